using Xamarin.Forms;

namespace BridaVo.Ui
{
    /// <summary>
    /// The app's list view: a ListView that keeps every cell (RetainElement).
    /// </summary>
    public class ExtendedListView : ListView
    {
    }
}
