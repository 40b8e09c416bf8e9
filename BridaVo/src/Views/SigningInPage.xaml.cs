using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridaVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SigningInPage : ContentPage
    {
        public SigningInPage()
        {
            // Builds the XAML layout; the page is shown only while signing in, so its progress row
            // is always visible.
            InitializeComponent();
        }
    }
}
