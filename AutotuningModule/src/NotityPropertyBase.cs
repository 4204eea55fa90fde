/*
 * Base for bindable objects. SetProperty stores a new value and raises PropertyChanged only when
 * Object.Equals reports a difference, then returns whether it changed, so setters can chain
 * dependent updates on true.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AutotuningModule
{
    public class NotityPropertyBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        
        protected bool SetProperty<T>(ref T field, T newValue, [CallerMemberName] string propertyName = null)
        {
            if (!Object.Equals(field, newValue))
            {
                field = newValue;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                return true;
            }

            return false;
        }
    }
}
