/*
 * Code-behind for a popup page that has no logic of its own beyond loading its compiled XAML
 * layout.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridaVo.Views.ModalDialogs.AddThing
{
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class AddThingDialog : PopupPage
    {
        public AddThingDialog()
        {
            // This must run before any element named in the XAML is accessed.
            InitializeComponent();            
        }
    }
}
