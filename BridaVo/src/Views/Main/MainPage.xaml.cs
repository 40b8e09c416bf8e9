/*
 * Main master-detail page that hands itself to the navigation executor, loads its XAML, and then
 * opens the device list as the first page.
 */
using BridaVo.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridaVo.Views.Main
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MainPage : MasterDetailPage
	{
		private readonly UserNavigationExecutor _userNavigationExecutor;
		
		internal MainPage (UserNavigationExecutor userNavigationExecutor)
		{
			_userNavigationExecutor = userNavigationExecutor;
            _userNavigationExecutor.SetMainPage(this);
			InitializeComponent ();
			// This runs only after the page has been registered with the executor and its XAML has
			// been loaded.
			_userNavigationExecutor.SelectPage(UserViewType.DeviceList);
		}
	}
}
