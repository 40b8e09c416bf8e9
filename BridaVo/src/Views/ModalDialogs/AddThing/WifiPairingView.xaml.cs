/*
 * Code-behind for a XAML content view whose constructor only loads its compiled markup.
 */
using Talvenor;
using BridaVo.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridaVo.Views.ModalDialogs.AddThing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WifiPairingView : ContentView
    {
        public WifiPairingView()
        {
            // Named XAML elements stay null until this call builds them.
            InitializeComponent();
        }
    }
}
