/*
 * Code-behind of a XAML resource dictionary; its constructor loads the resources declared in the
 * compiled markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridaVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NodeListStyles : ResourceDictionary
    {
        public NodeListStyles()
        {
            InitializeComponent();
        }
    }
}
