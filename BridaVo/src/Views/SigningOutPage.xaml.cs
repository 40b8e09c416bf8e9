/*
 * Defines a Xamarin.Forms page whose constructor only loads its XAML-built layout.
 */
namespace BridaVo.Views {

    public partial class SigningOutPage : Xamarin.Forms.ContentPage {
        public SigningOutPage() {
            InitializeComponent();
        }
    }
}
