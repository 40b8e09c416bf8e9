/*
 * Renders the custom editor on Android with no margins or padding, and switches it between a
 * read-only look and an editable look. On first attach it zeroes the native view's margins and
 * padding. Each time a new element arrives, it reads IsReadOnly: read-only removes the background,
 * disables input and uses the blue text colour, while editable applies the shared entry
 * background, dark text and enables input. IsReadOnly is read only inside OnElementChanged, so it
 * takes effect when an element is attached.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using BridaVo.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;

namespace BridaVo.Droid.ControlRenderers
{
    public class TalvenorEditorRenderer : EditorRenderer
    {
        public TalvenorEditorRenderer(Context context) : base(context)
        {
            
        }
        
        /// <summary>
        /// Both colours are parsed once when the type loads and are shared by every renderer
        /// instance.
        /// </summary>
        readonly static Color TextColorReadOnly = Color.ParseColor("#005A76");
        readonly static Color TextColorEditable = Color.ParseColor("#121212");

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement == null)
            {// perform initial setup
                // Copying the current parameters keeps the view's width and height, so only the
                // margins change.
                var layoutParameters = new ViewGroup.MarginLayoutParams(Control.LayoutParameters);
                layoutParameters.SetMargins(0, 0, 0, 0);
                Control.LayoutParameters = layoutParameters;
                this.Control.SetPadding(0, 0, 0, 0);
            }

            if (e.NewElement != null)
            {
                // Throws if the element is not a TalvenorEditor.
                var customTalvenorEditor = (TalvenorEditor)e.NewElement;
                if (customTalvenorEditor.IsReadOnly)
                {
                    // Clearing the background removes whatever drawable the view had, so the
                    // read-only text shows without a frame.
                    Control.Background = null;
                    Control.Enabled = false;
                    Control.SetTextColor(TextColorReadOnly);
                }
                else
                {
                    Control.SetBackgroundResource(Resource.Drawable.CommonEntryBackground);
                    Control.SetTextColor(TextColorEditable);
                    Control.Enabled = true;
                }
            }
        }
    }
}
