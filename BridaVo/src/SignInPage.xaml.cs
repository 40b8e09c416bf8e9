/*
 * Code-behind for a Xamarin.Forms page whose XAML is compiled ahead of time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridaVo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignInPage : ContentPage
    {
        public SignInPage()
        {
            // Builds the XAML-declared controls.
            InitializeComponent();
        }
    }
}
