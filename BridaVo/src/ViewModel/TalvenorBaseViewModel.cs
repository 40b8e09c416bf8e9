/*
 * Base view model that holds three display-state flags (progress, error and neutral) plus an error
 * message, each exposed through the base Set.
 */
using BridaVo.ViewModel.Mvvm;

namespace BridaVo.ViewModel
{
     public class TalvenorBaseViewModel : ViewModelBase
    {
        private bool _isProgress;
        private bool _isError;
        private bool _isNeutral;
        private string _errorMessage;


        public TalvenorBaseViewModel()
        {
            // A new instance starts neutral, with IsProgress and IsError at their default of
            // false; nothing here keeps the three flags mutually exclusive.
            IsNeutral = true;

        }

        public bool IsProgress
        {
            get => _isProgress;
            set => Set(ref _isProgress, value);
        }

        public bool IsError
        {
            get => _isError;
            set => Set(ref _isError, value);
        }

        public bool IsNeutral
        {
            get => _isNeutral;
            set => Set(ref _isNeutral, value);
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set => Set(ref _errorMessage, value);
        }
    }
}
