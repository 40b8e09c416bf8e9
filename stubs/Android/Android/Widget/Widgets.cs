// Stands in for the android.widget views BridaVo.Droid uses: TextView, EditText, Button, CompoundButton, Switch, ProgressBar, AbsSeekBar and SeekBar (state only, nothing drawn).
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; } = string.Empty;

        public void SetWidth(int pixels)
        {
        }

        /// <summary>
        /// The colour is dropped here, while Android stores it and redraws the text.
        /// </summary>
        public void SetTextColor(Color color)
        {
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public abstract class CompoundButton : Button
    {
        private bool _checked;

        protected CompoundButton(Context context) : base(context)
        {
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        /// <summary>
        /// Setting a different value raises CheckedChange.
        /// </summary>
        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value)
                    return;
                _checked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs());
            }
        }

        public class CheckedChangeEventArgs : EventArgs
        {
        }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context)
        {
        }

        public string TextOn { get; set; }
        public string TextOff { get; set; }
        public int ThumbTextPadding { get; set; }
        public bool ShowText { get; set; }
        public bool SplitTrack { get; set; }
        public int SwitchPadding { get; set; }

        /// <summary>
        /// The thumb and track resources are ignored here, while Android loads them as drawables.
        /// </summary>
        public void SetThumbResource(int resId)
        {
        }

        public void SetTrackResource(int resId)
        {
        }

        public void SetSwitchTextAppearance(Context context, int resid)
        {
        }
    }

    public class ProgressBar : View
    {
        private int _max = 100;
        private int _progress;

        public ProgressBar(Context context) : base(context)
        {
        }

        /// <summary>
        /// Lowering Max below the progress brings the progress down with it.
        /// </summary>
        public int Max
        {
            get => _max;
            set
            {
                _max = Math.Max(0, value);
                if (_progress > _max)
                    SetProgress(_max, false);
            }
        }

        /// <summary>
        /// Kept within 0..Max.
        /// </summary>
        public int Progress
        {
            get => _progress;
            set => SetProgress(value, false);
        }

        public ColorStateList ProgressTintList { get; set; }

        public PorterDuff.Mode ProgressTintMode { get; set; }

        internal void SetProgress(int progress, bool fromUser)
        {
            progress = Math.Max(0, Math.Min(_max, progress));
            if (progress == _progress)
                return;
            _progress = progress;
            OnProgressRefresh(progress, fromUser);
        }

        internal virtual void OnProgressRefresh(int progress, bool fromUser)
        {
        }
    }

    public abstract class AbsSeekBar : ProgressBar
    {
        protected AbsSeekBar(Context context) : base(context)
        {
        }

        public Drawable Thumb { get; private set; } = new Drawable();

        public void SetThumb(Drawable thumb)
        {
            Thumb = thumb;
        }
    }

    public class SeekBar : AbsSeekBar
    {
        private IOnSeekBarChangeListener _listener;

        public SeekBar(Context context) : base(context)
        {
        }

        public interface IOnSeekBarChangeListener
        {
            void OnProgressChanged(SeekBar seekBar, int progress, bool fromUser);
            void OnStartTrackingTouch(SeekBar seekBar);
            void OnStopTrackingTouch(SeekBar seekBar);
        }

        public void SetOnSeekBarChangeListener(IOnSeekBarChangeListener l)
        {
            _listener = l;
        }

        /// <summary>
        /// No thumb moves on touch here; Android's SeekBar drags the progress and calls
        /// OnStartTrackingTouch and OnStopTrackingTouch.
        /// </summary>
        internal override void OnProgressRefresh(int progress, bool fromUser)
        {
            _listener?.OnProgressChanged(this, progress, fromUser);
        }
    }
}
