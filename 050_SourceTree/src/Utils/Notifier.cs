/*
 * Base class that lets bindable classes raise PropertyChanged only when a value really changes,
 * with the property name filled in from the calling member.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SourceTree.Utils
{
    /// <summary>
    /// Base for bindable objects: SetProperty stores a changed value and raises PropertyChanged.
    /// </summary>
    public abstract class Notifier : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // When the values are equal by the type's default comparer, nothing is stored, no
            // event is raised and false is returned.
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The handler is read once, so with no subscribers nothing is called.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
