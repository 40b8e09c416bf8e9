using Xamarin.Forms;

namespace BridaVo.Ui
{
    /// <summary>
    /// The app's list view: a ListView whose caching strategy can be chosen in code; from XAML it
    /// keeps every cell.
    /// </summary>
    public class ExtendedListView : ListView
    {
        public ExtendedListView()
            : this(ListViewCachingStrategy.RetainElement)
        {
        }

        public ExtendedListView(ListViewCachingStrategy cachingStrategy)
            : base(cachingStrategy)
        {
        }
    }
}
