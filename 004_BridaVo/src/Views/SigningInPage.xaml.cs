using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridaVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SigningInPage : ContentPage
    {
        public SigningInPage()
        {
            // Builds the XAML layout; the progress row shows only while the BindingContext's
            // IsProgress is true.
            InitializeComponent();
        }
    }
}
