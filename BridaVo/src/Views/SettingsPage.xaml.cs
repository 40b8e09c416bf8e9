using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridaVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        public SettingsPage()
        {
            // No BindingContext is set here; UserViewFactory assigns a SettingsViewModel.
            InitializeComponent();
        }

        /// <summary>
        /// Runs on every appearance, so coming back from the system's battery dialog refreshes the
        /// shown state.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            (BindingContext as ViewModel.SettingsViewModel)?.OnAppeared();
        }
    }
}
