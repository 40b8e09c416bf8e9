using System;
using System.Reflection;
using System.Windows.Input;

namespace BridaVo.ViewModel.Mvvm
{
    /// <summary>
    /// A command that runs an action with the command parameter as T. A parameter of another type
    /// is converted; a null parameter for a value type T does not execute.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public RelayCommand(Action<T> execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            if (TryConvert(parameter, out var value))
            {
                _execute(value);
            }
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
