/*
 * Base of the view models: subclasses raise PropertyChanged by naming a property in a lambda, so
 * renaming the property keeps the notified name in step.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace OutlookConnector.ViewModels
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raises PropertyChanged with the name of the property in () => Property.</summary>
        protected void NotifyPropertyChanged<T>(Expression<Func<T>> property)
        {
            // The cast throws InvalidCastException unless the lambda body is a plain member access
            // such as () => Name.
            var name = ((MemberExpression)property.Body).Member.Name;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
