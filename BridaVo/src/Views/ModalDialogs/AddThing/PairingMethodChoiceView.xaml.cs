/*
 * Code-behind for a XAML content view; all layout lives in markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridaVo.Views.ModalDialogs.AddThing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PairingMethodChoiceView : ContentView
    {
        public PairingMethodChoiceView()
        {
            // Named XAML elements stay null until this runs.
            InitializeComponent();
        }
    }
}
