using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridaVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogsPage : ContentPage
    {
        public LogsPage()
        {
            // The BindingContext is a LogsViewModel set by the caller; popping the page disposes it.
            InitializeComponent();
        }
    }
}
