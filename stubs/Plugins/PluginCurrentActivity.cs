// Stands in for Plugin.CurrentActivity: CrossCurrentActivity.Current.Init(activity, bundle); nothing here asks for the activity on screen, so it is not kept.
using System;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        void Init(object activity, object bundle);
    }

    public static class CrossCurrentActivity
    {
        private static readonly Lazy<ICurrentActivity> LazyCurrent = new Lazy<ICurrentActivity>(() => new CurrentActivityImplementation());

        public static ICurrentActivity Current => LazyCurrent.Value;
    }

    internal class CurrentActivityImplementation : ICurrentActivity
    {
        public void Init(object activity, object bundle)
        {
        }
    }
}
