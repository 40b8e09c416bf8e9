/*
 * Defines the navigation arguments for the main page and a view model that acts on them through
 * the user navigation executor. It also exposes the master page view model and the selected page
 * for binding.
 */
using System;
using BridaVo.Navigation;
using BridaVo.Navigation.Arguments;
using BridaVo.ViewModel.Common;
using BridaVo.ViewModel.Mvvm;
using Xamarin.Forms;
namespace BridaVo.ViewModel
{
    /// <summary>
    /// Both values are nullable, and null means this navigation leaves that aspect unchanged.
    /// </summary>
    class MainPageArguments : INavigationArgument
    {
        public UserViewType? UserView { get; set; }
        public bool? IsLeftMenuPresented { get;  set; }
    }


    class MainPageViewModel : ViewModelBase, IDisposable, ITopViewModel
    {
        private readonly UserViewFactory _userViewFactory;
        private readonly UserNavigationExecutor _userNavigationExecutor;

        public delegate MainPageViewModel Factory();

        public MainPageViewModel(
            MasterPageViewModel masterPageViewModel, 
            UserViewFactory userViewFactory,
            UserNavigationExecutor userNavigationExecutor
            ) {
            MasterPageViewModel = masterPageViewModel;
            _userViewFactory = userViewFactory;
            _userNavigationExecutor = userNavigationExecutor;
        }


        private Page _selectedPage;
        public Page SelectedPage {
            get => _selectedPage;
            set => Set(ref _selectedPage, value);
        }


        public MasterPageViewModel MasterPageViewModel { get; }

        public void OnNavigated(INavigationArgument args)
        {
            // Arguments of any other type are ignored.
            if(args is MainPageArguments mainArgs)
            {
                // Only the presence of a value is checked here, so both true and false hide the
                // left menu.
                if (mainArgs.IsLeftMenuPresented.HasValue)
                    _userNavigationExecutor.HideLeftMenu();
                // A requested view is shown; the executor builds it through the view factory.
                if (mainArgs.UserView.HasValue)
                    _userNavigationExecutor.SelectPage(mainArgs.UserView.Value);
            }
        }

        public void Dispose()
        {
        }
    }

}
