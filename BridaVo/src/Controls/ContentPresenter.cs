using Xamarin.Forms;

namespace BridaVo.Controls
{
    /// <summary>
    /// Shows one view built from ItemTemplate; the view takes this presenter's binding context. A
    /// template selector is asked with the current binding context.
    /// </summary>
    public class ContentPresenter : ContentView
    {
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(
            nameof(ItemTemplate),
            typeof(DataTemplate),
            typeof(ContentPresenter),
            null,
            propertyChanged: ItemTemplatePropertyChanged);

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        private static void ItemTemplatePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((ContentPresenter)bindable).BuildContent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Only a selector depends on the binding context; a plain template is built once.
            if (ItemTemplate is DataTemplateSelector)
            {
                BuildContent();
            }
        }

        private void BuildContent()
        {
            var template = ItemTemplate;
            if (template is DataTemplateSelector selector)
            {
                template = selector.SelectTemplate(BindingContext, this);
            }

            if (template == null)
            {
                Content = null;
                return;
            }

            var content = template.CreateContent();
            Content = content is ViewCell cell ? cell.View : (View)content;
        }
    }
}
