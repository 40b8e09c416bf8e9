// Stands in for Plugin.CurrentActivity: CrossCurrentActivity.Current.Init(activity, bundle) keeps the activity that is on screen.
using System;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        object Activity { get; }
        void Init(object activity, object bundle);
    }

    public static class CrossCurrentActivity
    {
        private static readonly Lazy<ICurrentActivity> LazyCurrent = new Lazy<ICurrentActivity>(() => new CurrentActivityImplementation());

        public static ICurrentActivity Current => LazyCurrent.Value;
    }

    internal class CurrentActivityImplementation : ICurrentActivity
    {
        public object Activity { get; private set; }

        public void Init(object activity, object bundle)
        {
            Activity = activity;
        }
    }
}
