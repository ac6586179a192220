/*
 * Gives view models INotifyPropertyChanged support. SetProperty assigns a backing field and raises
 * PropertyChanged only on an actual change, using the caller's member name filled in by the
 * compiler.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace FairbrieftClient.UI {
    public abstract class ViewModelBase : INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Returns whether the value changed. For example, setting 3 over a stored 3 returns false
        /// and raises nothing.
        /// </summary>
        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null) {
            if (Equals(storage, value)) {
                return false;
            }
            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// A null property name tells WPF bindings that every property changed.
        /// </summary>
        public void NotifyAllPropertiesHaveChanged() {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }
    }
}
