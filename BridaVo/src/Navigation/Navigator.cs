/*
 * Forwards a view model to a callback supplied at construction. The owner of that callback decides
 * how showing the view model is carried out.
 */
using System;
using BridaVo.ViewModel.Mvvm;

namespace BridaVo.Navigation
{ 
    class Navigator
    {
        private readonly Action<ViewModelBase> _setViewModel;

        public Navigator(Action<ViewModelBase> setViewModel)
        {
            _setViewModel = setViewModel;
        }

        public void NavigateTo(ViewModelBase viewModelBase)
        {
            _setViewModel(viewModelBase);
        }
    }
}
