using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridaVo.Views.ModalDialogs.AddThing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WifiPairingConfigurationView : ContentView
	{
        public WifiPairingConfigurationView()
        {
            // Builds the XAML tree; bindings stay empty until a BindingContext arrives.
            InitializeComponent();
        }
    }
}
