/*
 * Renders the custom slider as a FormsSeekBar and maps the element's Minimum to Maximum range onto
 * integer progress counted in StepValue units. OnElementChanged sets the bar's maximum and its
 * starting position. OnElementPropertyChanged moves the bar when the element's Value differs from
 * the bar's position by more than Epsilon. When the user drags the bar, OnProgressChanged writes
 * the new value back to the element. OnLayout centers the thumb vertically and, on newer API
 * levels, tints the progress.
 */
using System;
using Android.Content;
using Android.Widget;
using BridaVo.Controls;
using BridaVo.Droid.ControlRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
#pragma warning disable 618

[assembly: ExportRenderer(typeof(TalvenorSlider), typeof(TalvenorSliderRenderer))]
namespace BridaVo.Droid.ControlRenderers
{
    public class TalvenorSliderRenderer : ViewRenderer<TalvenorSlider, SeekBar>,
        global::Android.Widget.SeekBar.IOnSeekBarChangeListener
    {
        /// <summary>
        /// Tolerance in element value units. A Value within this distance of the bar's position is
        /// not written to the bar.
        /// </summary>
        const double Epsilon = 0.01;

        public TalvenorSliderRenderer(Context context) : base(context)
        {
            AutoPackage = false;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TalvenorSlider> e)
        {
            base.OnElementChanged(e);

            if (Control == null)
            {
                var seekBar = CreateNativeControl();
                SetNativeControl(seekBar);
            }

            if (e.OldElement != null)
            {
                Control.SetOnSeekBarChangeListener(null);
            }

            if (e.NewElement != null)
            {
                Control.SetOnSeekBarChangeListener(this);

                var slider = e.NewElement;
                // Max is the number of steps. For example, Minimum 0, Maximum 10 and StepValue 0.5
                // give 20. The cast truncates, so a range that is not a whole multiple of the step
                // loses its partial last step.
                Control.Max = (int) ((slider.Maximum - slider.Minimum) / slider.StepValue);
                SetProgress(Control, slider.Value, slider.Minimum, slider.StepValue);
            }
        }
        
        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            var element = Element;
            var seekBar = Control;

            if (e.PropertyName == Slider.ValueProperty.PropertyName)
            {
                // GetProgress returns the value in element units, not the raw progress, so it can
                // be compared with Value directly.
                var progress = GetProgress(seekBar);
                var targetProgress = element.Value;
                if (Math.Abs(progress - targetProgress) > Epsilon)
                {
                    SetProgress(seekBar, element.Value, element.Minimum, element.StepValue);
                }
            }
        }

        void SetProgress(SeekBar seekBar, double value, double minimum, double step)
        {
            // Truncates toward zero. For example, value 3.2 with minimum 0 and step 0.5 gives 6.4,
            // so the progress is 6.
            seekBar.Progress = (int) ((value - minimum) / step);
        }

        double GetProgress(SeekBar seekBar)
        {
            // Reverses SetProgress. Progress 6 with step 0.5 and minimum 0 gives 3.0. A Value of
            // 3.2 therefore reads back as 3.0, differs by more than Epsilon, and is sent to the
            // bar again on each Value change.
            return seekBar.Progress * Element.StepValue + Element.Minimum;
        }

        void global::Android.Widget.SeekBar.IOnSeekBarChangeListener.OnProgressChanged(SeekBar seekBar, int progress, bool fromUser)
        {
            double actualValue = GetProgress(seekBar);
            // Programmatic SetProgress calls report fromUser as false, so only drags overwrite the
            // element's Value.
            if (fromUser)
                ((IElementController) Element).SetValueFromRenderer(Slider.ValueProperty, actualValue);
        }

        protected override SeekBar CreateNativeControl()
        {
            return new FormsSeekBar(Context);
        }

        void global::Android.Widget.SeekBar.IOnSeekBarChangeListener.OnStartTrackingTouch(SeekBar seekBar)
        {
        }

        void global::Android.Widget.SeekBar.IOnSeekBarChangeListener.OnStopTrackingTouch(SeekBar seekBar)
        {
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
            // The Thumb getter needs API 16, so older devices skip thumb centering and tinting.
            if ((int) Android.OS.Build.VERSION.SdkInt < 16)
                return;
            if (Control == null)
                return;

            var seekBar = Control;
            var thumb = Control.Thumb;
            // Centers the thumb vertically. For example, a bar 48 high with a thumb 32 high gives
            // a top of 8.
            var newTop = seekBar.Height / 2 - thumb.IntrinsicHeight / 2;
            thumb.SetBounds(thumb.Bounds.Left, newTop, thumb.Bounds.Left + thumb.IntrinsicWidth,
                newTop + thumb.IntrinsicHeight);

            // ProgressTintList and ProgressTintMode exist only from API 21.
            if ((int) Android.OS.Build.VERSION.SdkInt >= 21)
            {
                seekBar.ProgressTintList = Android.Content.Res.ColorStateList.ValueOf(Color.FromHex("#1DB984").ToAndroid());
                seekBar.ProgressTintMode = Android.Graphics.PorterDuff.Mode.SrcIn;
            }
        }
    }
}
