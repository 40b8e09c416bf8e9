/*
 * Popup page whose layout comes from its compiled XAML; the code-behind only loads that markup.
 */
using BridaVo.ViewModel.ModalDialogs.ThingMore;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridaVo.Views.ModalDialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ThingMoreView : PopupPage
    {
        public ThingMoreView()
        {
            // Builds the XAML-defined content, so named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
