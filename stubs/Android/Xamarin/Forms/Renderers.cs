// Stands in for the renderer side of Xamarin.Forms.Platform.Android: ExportRendererAttribute, ElementChangedEventArgs, ViewRenderer, EditorRenderer (FormsEditText), PlatformEffect and IImageSourceHandler.
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        /// <summary>
        /// (element type, renderer type), registered with Forms' Registrar by Forms.Init.
        /// </summary>
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        /// <summary>
        /// No constructor sets this or NewElement, so both are always null here; Xamarin.Forms'
        /// class takes them in its constructor.
        /// </summary>
        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    /// <summary>
    /// A Forms view shown through a native control; the renderer is the control's parent view
    /// unless AutoPackage is turned off.
    /// </summary>
    public abstract class ViewRenderer<TView, TNativeView> : ViewGroup
        where TView : Xamarin.Forms.View
        where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Never set here, so it is always null and nothing calls OnElementChanged; in
        /// Xamarin.Forms, SetElement sets it and makes that call.
        /// </summary>
        public TView Element { get; }

        public TNativeView Control { get; private set; }

        protected bool AutoPackage { get; set; } = true;

        /// <summary>
        /// Ignores both constraints and answers with the control's minimum size, whereas
        /// Xamarin.Forms measures the control within them.
        /// </summary>
        public virtual SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint)
        {
            var control = Control;
            return new SizeRequest(new Size(control?.MinimumWidth ?? 0, control?.MinimumHeight ?? 0));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        protected virtual TNativeView CreateNativeControl()
        {
            return default;
        }

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null && Control.Parent == this)
                RemoveView(Control);

            Control = control;
            if (control != null && AutoPackage)
                AddView(control);
        }

    }

    public class FormsEditText : EditText
    {
        public FormsEditText(Context context) : base(context)
        {
        }
    }

    /// <summary>
    /// An Editor shown as an edit text that keeps the element's text and enabled state.
    /// </summary>
    public class EditorRenderer : ViewRenderer<Editor, FormsEditText>
    {
        public EditorRenderer(Context context) : base(context)
        {
        }

        protected override FormsEditText CreateNativeControl()
        {
            return new FormsEditText(Context);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement == null)
                return;

            if (Control == null)
            {
                var edit = CreateNativeControl();
                edit.LayoutParameters = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
                SetNativeControl(edit);
            }

            Control.Text = e.NewElement.Text ?? string.Empty;
            Control.Enabled = e.NewElement.IsEnabled;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == Editor.TextProperty.PropertyName)
                Control.Text = Element.Text ?? string.Empty;
            else if (e.PropertyName == VisualElement.IsEnabledProperty.PropertyName)
                Control.Enabled = Element.IsEnabled;
        }
    }

    public abstract class PlatformEffect : PlatformEffect<ViewGroup, global::Android.Views.View>
    {
    }

    public interface IImageSourceHandler : IRegisterable
    {
        Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default(CancellationToken));
    }
}
