using System;
using System.Reflection;
using System.Windows.Input;

namespace BridaVo.ViewModel.Mvvm
{
    /// <summary>
    /// A command that runs an action with the command parameter as T, optionally guarded by a
    /// can-execute function. A parameter of another type is converted; a null parameter for a
    /// value type T does not execute.
    /// </summary>
    public class RelayCommand<T> : ICommand, IExecuteWithObject
    {
        private Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public RelayCommand(Action<T> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public object Target => _execute?.Target;

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter)
        {
            if (_execute == null)
            {
                return false;
            }

            if (_canExecute == null)
            {
                return true;
            }

            return TryConvert(parameter, out var value) && _canExecute(value);
        }

        public void Execute(object parameter)
        {
            if (_execute == null || !TryConvert(parameter, out var value))
            {
                return;
            }

            if (_canExecute == null || _canExecute(value))
            {
                _execute(value);
            }
        }

        public void ExecuteWithObject(object parameter)
        {
            Execute(parameter);
        }

        public void MarkForDeletion()
        {
            _execute = null;
            RaiseCanExecuteChanged();
        }

        private static bool TryConvert(object parameter, out T value)
        {
            value = default(T);
            if (parameter == null)
            {
                // A value type cannot take null (a Nullable<T> can).
                return !typeof(T).GetTypeInfo().IsValueType || Nullable.GetUnderlyingType(typeof(T)) != null;
            }

            if (parameter is T typed)
            {
                value = typed;
                return true;
            }

            try
            {
                var targetType = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                value = targetType.GetTypeInfo().IsEnum
                    ? (T)Enum.Parse(targetType, parameter.ToString())
                    : (T)Convert.ChangeType(parameter, targetType);
                return true;
            }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is ArgumentException || e is OverflowException)
            {
                return false;
            }
        }
    }
}
