/*
 * Code-behind for a Xamarin.Forms page whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridaVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConnectionDetailsPage : ContentPage
    {
        public ConnectionDetailsPage()
        {
            // Creates the XAML-declared controls, which don't exist before this call.
            InitializeComponent();
        }
    }
}
