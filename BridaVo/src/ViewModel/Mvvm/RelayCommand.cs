/*
 * Wraps a parameterless action as an ICommand. Execute checks CanExecute again itself, so a caller
 * that ignores CanExecute still runs nothing while the guard returns false.
 */
using System;
using System.Windows.Input;

namespace BridaVo.ViewModel.Mvvm
{
    /// <summary>
    /// A command that runs an action, optionally guarded by a can-execute function. The command
    /// parameter is ignored.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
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

        /// <summary>
        /// CanExecuteChanged is raised only here. The owner calls this when the guard's inputs
        /// change, as SettingsViewModel does when battery optimization changes.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter)
        {
            // Without a guard, the command is always enabled.
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                _execute();
            }
        }
    }
}
