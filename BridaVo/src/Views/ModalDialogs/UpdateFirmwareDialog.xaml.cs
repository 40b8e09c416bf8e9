/*
 * A popup page whose only behavior is building its layout from the paired XAML.
 */
using Rg.Plugins.Popup.Pages;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridaVo.Views.ModalDialogs
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UpdateFirmwareDialog : PopupPage
	{
		public UpdateFirmwareDialog()
		{
			InitializeComponent();
		}
	}
}
