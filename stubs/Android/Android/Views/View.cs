// Stands in for android.view View, ViewGroup (with its layout params), IViewParent, MotionEvent and TextAlignment: view state without drawing.
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views.Animations;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public interface IOnAttachStateChangeListener
        {
            void OnViewAttachedToWindow(View attachedView);
            void OnViewDetachedFromWindow(View detachedView);
        }

        public Context Context { get; }

        public Drawable Background { get; set; }

        public bool Enabled { get; set; } = true;

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public Java.Lang.Object Tag { get; set; }

        public IViewParent Parent { get; internal set; }

        public virtual bool Pressed { get; set; }

        public bool DuplicateParentStateEnabled { get; set; }

        public TextAlignment TextAlignment { get; set; }

        public Animation Animation { get; set; }

        /// <summary>
        /// Views are never laid out here, so the height stays 0.
        /// </summary>
        public int Height { get; }

        internal int MinimumWidth { get; private set; }

        internal int MinimumHeight { get; private set; }

        public void SetBackgroundResource(int resid)
        {
            Background = resid == 0 ? null : Context.Resources.GetDrawable(resid);
        }

        /// <summary>
        /// The padding is dropped here, while Android stores it and uses it in layout.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom)
        {
        }

        public void SetMinimumWidth(int minWidth)
        {
            MinimumWidth = minWidth;
        }

        public void SetMinimumHeight(int minHeight)
        {
            MinimumHeight = minHeight;
        }

        /// <summary>
        /// The listener is not kept here, so no click ever reaches it; Android calls it when a
        /// press ends on the view.
        /// </summary>
        public void SetOnClickListener(IOnClickListener l)
        {
        }

        public void SetOnTouchListener(IOnTouchListener l)
        {
        }

        public void AddOnAttachStateChangeListener(IOnAttachStateChangeListener listener)
        {
        }

        public void RemoveOnAttachStateChangeListener(IOnAttachStateChangeListener listener)
        {
        }

        /// <summary>
        /// Pressed while a touch that started on the view lasts; an enabled view consumes touches.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            // Android returns whether the view is clickable, even when it is disabled, and
            // performs the click on Up; here an enabled view always consumes the touch and no
            // click follows.
            if (!Enabled)
                return false;
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    Pressed = true;
                    break;
                case MotionEventActions.Up:
                case MotionEventActions.Cancel:
                    Pressed = false;
                    break;
            }
            return true;
        }

        /// <summary>
        /// Nothing is drawn here, so there is nothing to redraw.
        /// </summary>
        public virtual void Invalidate()
        {
        }

        public void Invalidate(int l, int t, int r, int b)
        {
        }

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }
    }

    public interface IViewParent
    {
    }

    public class ViewGroup : View, IViewParent
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => _children.Count;

        public View GetChildAt(int index)
        {
            return index >= 0 && index < _children.Count ? _children[index] : null;
        }

        /// <summary>
        /// A child that already has a parent is not checked here; Android throws
        /// IllegalStateException for it.
        /// </summary>
        public void AddView(View child)
        {
            _children.Add(child);
            child.Parent = this;
        }

        public void RemoveView(View view)
        {
            if (_children.Remove(view))
                view.Parent = null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(LayoutParams source) : base(source?.Width ?? WrapContent, source?.Height ?? WrapContent)
            {
            }

            public void SetMargins(int left, int top, int right, int bottom)
            {
            }
        }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Cancel = 3,
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        /// <summary>
        /// Action has no setter and MotionEvent no other constructor, so every event made here
        /// reports Down (0).
        /// </summary>
        public MotionEventActions Action { get; }
    }

    public enum TextAlignment
    {
        Center = 4,
    }
}
