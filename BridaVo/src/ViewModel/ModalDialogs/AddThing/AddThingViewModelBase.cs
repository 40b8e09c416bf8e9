/*
 * Common base for the add-thing wizard pages, giving each one a title the dialog can show.
 */
using BridaVo.ViewModel.Mvvm;

namespace BridaVo.ViewModel.ModalDialogs.AddThing
{
    public class AddThingViewModelBase : ViewModelBase
    {
        private string _title;

        public string Title
        {
            get => _title;
            set => Set(ref _title, value);
        }
    }
}
