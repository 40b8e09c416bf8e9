/*
 * Renders the shared Google sign-in control as a native SignInButton and puts the element's text
 * on the button's first TextView child. The text is applied again when the desired size is
 * requested, on each click and touch, and when the button is attached to a window. Invalidate,
 * OnMeasure and OnLayout also invalidate the native control before handing off to the base
 * renderer.
 */
using Android.Content;
using Android.Gms.Common;
using Android.Views;
using Android.Widget;
using BridaVo.Controls;
using BridaVo.Droid.ControlRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;

[assembly: ExportRenderer(typeof(GoogleSignInButton), typeof(GoogleSignInButtonRenderer))]
namespace BridaVo.Droid.ControlRenderers {
    public class GoogleSignInButtonRenderer : ViewRenderer<GoogleSignInButton, SignInButton>,
        View.IOnClickListener, View.IOnTouchListener, View.IOnAttachStateChangeListener {

        public GoogleSignInButtonRenderer(Context context) : base(context) {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<GoogleSignInButton> e) {
            base.OnElementChanged(e);

            if (Control == null) {
                var nativeControl = CreateNativeControl();
                SetNativeControl(nativeControl);
            }

            if (e.OldElement != null) {
                Control.SetOnClickListener(null);
                Control.RemoveOnAttachStateChangeListener(this);
            }

            // Each of these listeners calls back into this renderer. The label is set now and
            // again on each event.
            if (e.NewElement != null) {
                Control.SetOnClickListener(this);
                Control.SetOnTouchListener(this);
                Control.AddOnAttachStateChangeListener(this);
                SetButtonText(Control, Element.Text);
            }
        }

        /// <summary>
        /// Stops at the first child that is a TextView. If no child is a TextView, nothing changes.
        /// The width is truncated from WidthRequest, so 150.7 becomes 150.
        /// </summary>
        void SetButtonText(SignInButton signInButton, string buttonText) {
            for (int i = 0; i < signInButton.ChildCount; i++) {
                var v = signInButton.GetChildAt(i) as TextView;
                if (v != null) {
                    v.Text = buttonText;
                    v.SetWidth((int) Element.WidthRequest);
                    v.SetPadding(0, 0, 0, 0);
                    v.TextAlignment = global::Android.Views.TextAlignment.Center;
                    return;  
                }
            }    
        }

        public override void Invalidate() {
            Control.Invalidate();
            base.Invalidate();
        }

        /// <summary>
        /// Applies the label again before the base renderer measures, so the measurement uses the
        /// current text and width.
        /// </summary>
        public override SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint) {
            UpdateText();
            return base.GetDesiredSize(widthConstraint, heightConstraint);
        }

        protected override SignInButton CreateNativeControl() {
            return new SignInButton(Context);
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) {
            Control.Invalidate();
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b) {
            Control.Invalidate(l, t, r, b);
            base.OnLayout(changed, l, t, r, b);
        }

        void UpdateText() {
            SetButtonText(Control, Element.Text);
        }

        public void OnClick(View v) {
            Element.SendClicked();
            UpdateText();
        }

        /// <summary>
        /// Returning false leaves the touch unhandled, so the button's own click handling still
        /// runs and can reach OnClick.
        /// </summary>
        public bool OnTouch(View v, MotionEvent e) {
            UpdateText();
            return false;
        }

        public void OnViewAttachedToWindow(View attachedView) {
            UpdateText();
        }

        public void OnViewDetachedFromWindow(View detachedView) {
        }

    }
}
