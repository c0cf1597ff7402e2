using System;
using System.Windows.Input;

namespace WindowsFirewallControl.Common
{
    /// <summary>
    /// Command that runs an action without a parameter.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action m_Execute;

        public RelayCommand(Action execute)
        {
            m_Execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => m_Execute();
    }

    /// <summary>
    /// Command that hands its binding parameter on as T.
    /// </summary>
    public class RelayCommand<T> : DelegateCommand<T>
    {
        public RelayCommand(Action<T> execute) : base(execute)
        {
        }
    }
}
