using System;
using System.Threading.Tasks;
using Talvenor.Client.Services;
using BridaVo.Navigation;
using BridaVo.Services;

namespace BridaVo.ViewModel.ModalDialogs.AddThing
{
    class GenerateTokenViewModel : AddThingViewModelBase
    {
        private readonly UserStateProvider _userStateProvider;
        private readonly PopupNavigationManager _popupNavigationManager;
        private readonly Action<TalvenorThing> _addThingAction;

        public delegate GenerateTokenViewModel Factory(Action<TalvenorThing> addThingAction);

        public GenerateTokenViewModel( 
            UserStateProvider userStateProvider, Action<TalvenorThing> addThingAction, PopupNavigationManager popupNavigationManager)
        {
            _userStateProvider = userStateProvider;
            Title = "Generating token";
            _popupNavigationManager = popupNavigationManager;
            // GenerateToken is not awaited. Its first await returns control here, so
            // _addThingAction is assigned before the delay ends and before the action is used.
            GenerateToken();
            _addThingAction = addThingAction;
        }

        /// <summary>
        /// This is async void, so no caller can observe an exception and every failure is swallowed
        /// here. With no user or on a failure nothing is added, and the popup closes either way.
        /// </summary>
        private async void GenerateToken()
        {
            try
            {
                await Task.Delay(1000);
                var thingManagement = _userStateProvider.User?.ThingManagement;
                if (thingManagement == null)
                    return;

                var thing = await thingManagement.AddThing("");
                _addThingAction(thing);
            }
            catch (Exception)
            {
            }
            finally
            {
                await _popupNavigationManager.PopAsync(true);
            }
            
        }
    }
}
