/*
 * Content page whose layout comes entirely from its XAML markup.
 */
using Xamarin.Forms;

namespace BridaVo.Views.Main
{
    public partial class MainPageMaster : ContentPage
    {
        public MainPageMaster()
        {
            // Loads the XAML layout; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
