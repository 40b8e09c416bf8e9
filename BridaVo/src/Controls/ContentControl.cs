/*
 * Builds a view for the bound view model through the bound factory and shows it as this control's
 * content, rebuilding whenever either property changes once both are set.
 */
using System.Runtime.CompilerServices;

using Xamarin.Forms;

using BridaVo.Navigation;
using BridaVo.ViewModel.Mvvm;

namespace BridaVo.Controls
{
    public class ContentControl : ContentView
    {
        public static readonly BindableProperty ViewFactoryProperty = BindableProperty.Create(
            nameof(ViewFactory),
            typeof(IViewFactory),
            typeof(ContentControl),
            null);

        public static readonly BindableProperty ViewModelProperty = BindableProperty.Create(
            nameof(ViewModel),
            typeof(ViewModelBase),
            typeof(ContentControl),
            null);

        public IViewFactory ViewFactory
        {
            get => (IViewFactory)GetValue(ViewFactoryProperty);
            set => SetValue(ViewFactoryProperty, value);
        }

        public ViewModelBase ViewModel
        {
            get => (ViewModelBase)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Either property may be assigned first, so both trigger the rebuild; content is
            // replaced only when both are non-null, otherwise the previous content stays.
            if (propertyName == ViewModelProperty.PropertyName || propertyName == ViewFactoryProperty.PropertyName)
            {
                if (ViewFactory != null && ViewModel != null)
                {
                    // The factory chooses the view from the view model's runtime type, not the
                    // declared ViewModelBase.
                    var content = ViewFactory.Create(ViewModel.GetType());
                    content.BindingContext = ViewModel;

                    Content = content;
                }
            }

            base.OnPropertyChanged(propertyName);
        }
    }
}
