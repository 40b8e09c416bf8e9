/*
 * Adds a Set helper to ObservableCollection so that a derived collection can expose bindable
 * properties of its own, reported through the collection's OnPropertyChanged.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BridaVo.ViewModel.Mvvm
{
    /// <summary>
    /// An observable collection whose own properties set through Set raise PropertyChanged.
    /// </summary>
    public class ObservableCollectionViewModelBase<T> : ObservableCollection<T>
    {
        protected bool Set<TValue>(ref TValue field, TValue value, [CallerMemberName] string propertyName = null)
        {
            // An equal value leaves the field alone and raises nothing.
            if (EqualityComparer<TValue>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}
