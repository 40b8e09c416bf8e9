using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BridaVo.ViewModel.Mvvm
{
    /// <summary>
    /// An observable collection that is also a view model: its own properties set through Set
    /// raise PropertyChanged like ViewModelBase's.
    /// </summary>
    public class ObservableCollectionViewModelBase<T> : ObservableCollection<T>
    {
        protected bool Set<TValue>(ref TValue field, TValue value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<TValue>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected bool Set<TValue>(ref TValue field, TValue value, Action onChanged, [CallerMemberName] string propertyName = null)
        {
            if (!Set(ref field, value, propertyName))
            {
                return false;
            }

            onChanged?.Invoke();
            return true;
        }

        public void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
    }
}
