/*
 * Adapts a delegate to ICommand so controls can bind to view-model actions; since CanExecute is
 * constant, CanExecuteChanged accessors discard every handler.
 */
using System;
using System.Windows.Input;

namespace OutlookConnector.ViewModels
{
    /// <summary>A command that runs an action with the view's parameter; always executable.</summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> m_execute;

        public RelayCommand(Action<object> execute)
        {
            m_execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            m_execute(parameter);
        }
    }
}
