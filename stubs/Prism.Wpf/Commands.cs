// Stand-in for Prism's commands (Prism.Commands): DelegateCommand and DelegateCommand<T>, only the
// members the suite calls. Written from their callers.
using System;
using System.Windows.Input;

namespace Prism.Commands
{
    public abstract class DelegateCommandBase : ICommand
    {
        public event EventHandler CanExecuteChanged;

        protected abstract void Execute(object parameter);

        protected abstract bool CanExecute(object parameter);

        void ICommand.Execute(object parameter) => Execute(parameter);

        bool ICommand.CanExecute(object parameter) => CanExecute(parameter);

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action executeMethod;
        private readonly Func<bool> canExecuteMethod;

        public DelegateCommand(Action executeMethod) : this(executeMethod, () => true) { }

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            this.executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            this.canExecuteMethod = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        public void Execute() => executeMethod();

        public bool CanExecute() => canExecuteMethod();

        protected override void Execute(object parameter) => Execute();

        protected override bool CanExecute(object parameter) => CanExecute();
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> executeMethod;
        private readonly Func<T, bool> canExecuteMethod;

        public DelegateCommand(Action<T> executeMethod) : this(executeMethod, o => true) { }

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            this.executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            this.canExecuteMethod = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        public void Execute(T parameter) => executeMethod(parameter);

        public bool CanExecute(T parameter) => canExecuteMethod(parameter);

        protected override void Execute(object parameter) => Execute((T)parameter);

        protected override bool CanExecute(object parameter) => CanExecute((T)parameter);
    }
}
