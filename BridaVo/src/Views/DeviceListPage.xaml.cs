/*
 * Code-behind for a Xamarin.Forms content page whose layout comes from XAML.
 */
namespace BridaVo.Views
{
    using Xamarin.Forms;

    public partial class DeviceListPage : global::Xamarin.Forms.ContentPage {
        public DeviceListPage() {
            // Builds the controls declared in the page's XAML markup.
            InitializeComponent();
        }
    }
}
