/*
 * Code-behind that only loads this view's compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridaVo.Views.ModalDialogs.AddThing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GenerateTokenView : ContentView
    {
        public GenerateTokenView()
        {
            // Builds the controls declared in the XAML.
            InitializeComponent();
        }
    }
}
