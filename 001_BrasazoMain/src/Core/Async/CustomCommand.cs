using System;
using System.Windows.Input;

namespace Brasazo.Core.Async
{
    /// <summary>
    /// A menu item's command: always enabled, it runs the given action.
    /// </summary>
    public class CustomCommand : ICommand
    {
        private readonly Action action;

        public CustomCommand(Action action)
        {
            this.action = action;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            action();
        }
    }
}
