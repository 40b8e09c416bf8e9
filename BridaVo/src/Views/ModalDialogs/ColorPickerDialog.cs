/*
 * Popup page whose content and behaviour come from its paired XAML.
 */
using Rg.Plugins.Popup.Pages;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridaVo.Views.ModalDialogs
{
	public partial class ColorPickerDialog : PopupPage
	{
		public ColorPickerDialog()
		{
			// Builds the XAML-declared controls; named elements are null before this.
			InitializeComponent();
		}
	}
}
