using System;
using System.Windows.Input;

namespace BridaVo.ViewModel.Mvvm
{
    /// <summary>
    /// A command that runs an action, optionally guarded by a can-execute function. The command
    /// parameter is ignored.
    /// </summary>
    public class RelayCommand : ICommand, IExecuteWithObject
    {
        private Action _execute;
        private readonly Func<bool> _canExecute;

        public RelayCommand(Action execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public object Target => _execute?.Target;

        /// <summary>
        /// Tells the bound controls to query CanExecute again.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter)
        {
            return _execute != null && (_canExecute == null || _canExecute());
        }

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                _execute();
            }
        }

        public void ExecuteWithObject(object parameter)
        {
            Execute(parameter);
        }

        /// <summary>
        /// Drops the action; the command does nothing and can no longer execute afterwards.
        /// </summary>
        public void MarkForDeletion()
        {
            _execute = null;
            RaiseCanExecuteChanged();
        }
    }
}
