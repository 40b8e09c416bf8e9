/*
 * Page code-behind that notifies its AboutViewModel binding context whenever the page appears.
 */
using Xamarin.Forms;

namespace BridaVo.Views
{
    public partial class AboutPage : ContentPage
    {
        public AboutPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// If BindingContext is null or another type, the cast yields null and nothing is called.
        /// </summary>
        protected override void OnAppearing()
        {
            (BindingContext as ViewModel.About.AboutViewModel)?.OnAppeared();
        }
    }
}
