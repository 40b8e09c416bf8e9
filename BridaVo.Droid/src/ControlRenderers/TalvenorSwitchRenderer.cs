/*
 * Renders the custom switch as a styled Android Switch and keeps its Checked state in step with
 * the element's IsToggled in both directions. The native switch is tagged with this renderer, so
 * OnElementChanged can tell whether the current control is its own. If it is not, a new switch is
 * built, styled by SetSwitchProperties and hooked to CheckedChange. The element's Toggled events
 * push IsToggled into the switch, and native CheckedChange events write Checked back through
 * SetValueFromRenderer. Dispose detaches both handlers.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using BridaVo.Controls;
using BridaVo.Droid.ControlRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(TalvenorSwitch), typeof(TalvenorSwitchRenderer))]
namespace BridaVo.Droid.ControlRenderers
{
    public class TalvenorSwitchRenderer : ViewRenderer<TalvenorSwitch, global::Android.Widget.Switch>
    {
        private readonly Context _context;

        public TalvenorSwitchRenderer(Context context)
            : base(context)
        {
            _context = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TalvenorSwitch> e)
        {
            base.OnElementChanged(e);

            // A control without this renderer's tag is replaced, even if one already exists.
            if (Control == null || Control.Tag != this)
            {
                // init, set properties
                var androidSwitch = new global::Android.Widget.Switch(_context)
                {
                    Tag = this
                };

                SetNativeControl(androidSwitch);
                // Runs after SetNativeControl because SetSwitchProperties reads Control.
                SetSwitchProperties(androidSwitch);

                androidSwitch.CheckedChange += AndroidSwitchOnCheckedChange;
            }

            if (e.OldElement != null)
            {
                // remove old subscription events
                e.OldElement.Toggled -= ElementOnToggled;
            }

            if (e.NewElement != null)
            {
                // subscribe to events
                e.NewElement.Toggled += ElementOnToggled;
                // If the value changes, this raises CheckedChange, which writes the same value
                // back to the element.
                Control.Checked = e.NewElement.IsToggled;
            }

        }

        private void SetSwitchProperties(global::Android.Widget.Switch androidSwitch)
        {
            androidSwitch.Checked = Control.Checked;
            androidSwitch.Animation = null;
            androidSwitch.TextOn = "On";
            androidSwitch.TextOff = "Off";
            // ThumbTextPadding, SwitchPadding and the minimum sizes below are raw pixels, not
            // density-independent units.
            androidSwitch.ThumbTextPadding = 9;
            // ShowText and SplitTrack exist only from API 21.
            if ((int) Build.VERSION.SdkInt >= 21)
            {
                androidSwitch.ShowText = true;
                androidSwitch.SplitTrack = false;
            }

            androidSwitch.SwitchPadding = 3;
            androidSwitch.SetThumbResource(Resource.Drawable.abc_switch_thumb_material);
            androidSwitch.SetTrackResource(Resource.Drawable.abc_switch_track_mtrl_alpha);
            androidSwitch.SetSwitchTextAppearance(_context, Resource.Style.switch_text_style);
            androidSwitch.SetMinimumWidth(120);
            androidSwitch.SetMinimumHeight(100);
        }

        /// <summary>
        /// Needs the switch to already be attached to a ViewGroup parent. The switch is re-added as
        /// the parent's last child.
        /// </summary>
        private void ElementOnToggled(object sender, ToggledEventArgs toggledEventArgs)
        {
            ViewGroup parent = (ViewGroup) Control.Parent;
            parent.RemoveView(Control);
            Control.Checked = Element.IsToggled;
            parent.AddView(Control);
        }

        /// <summary>
        /// Reads Control.Checked instead of the event arguments. Both carry the new state.
        /// </summary>
        private void AndroidSwitchOnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs checkedChangeEventArgs)
        {
            ((IElementController)Element).SetValueFromRenderer(Xamarin.Forms.Switch.IsToggledProperty, Control.Checked);
        }

        /// <summary>
        /// Unsubscribes both handlers before base disposal, so neither the element nor the native
        /// switch calls back into this renderer afterward.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                var element = Element;
                if (element != null)
                {
                    element.Toggled -= ElementOnToggled;
                }

                var androidSwitch = Control;
                if (androidSwitch != null)
                {
                    androidSwitch.CheckedChange -= AndroidSwitchOnCheckedChange;
                }
            }

            base.Dispose(disposing);
        }
    }
}
