// Stand-in for Prism's commands (Prism.Commands): DelegateCommand and DelegateCommand<T>, only the
// members the suite calls. Written from their callers.
using System;
using System.Windows.Input;

namespace Prism.Commands
{
    public class DelegateCommand : ICommand
    {
        private readonly Action executeMethod;

        public DelegateCommand(Action executeMethod)
        {
            this.executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
        }

        /// <summary>
        /// Handlers are dropped here, unlike Prism, which keeps and raises them.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        void ICommand.Execute(object parameter) => executeMethod();

        bool ICommand.CanExecute(object parameter) => true;
    }

    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> executeMethod;

        public DelegateCommand(Action<T> executeMethod)
        {
            this.executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        void ICommand.Execute(object parameter) => executeMethod((T)parameter);

        bool ICommand.CanExecute(object parameter) => true;
    }
}
