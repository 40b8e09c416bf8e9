using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BridaVo.ViewModel.Mvvm
{
    /// <summary>
    /// Base of every view model: raises PropertyChanged when a property set through Set really
    /// changes its value.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stores the value and raises PropertyChanged for the calling property. Returns false,
        /// without raising, when the value equals the stored one.
        /// </summary>
        protected bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Like Set, then runs onChanged after PropertyChanged when the value changed.
        /// </summary>
        protected bool Set<T>(ref T field, T value, Action onChanged, [CallerMemberName] string propertyName = null)
        {
            if (!Set(ref field, value, propertyName))
            {
                return false;
            }

            onChanged?.Invoke();
            return true;
        }

        public virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
