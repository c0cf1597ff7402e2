/*
 * Wraps delegates as a WPF ICommand, converting each command parameter to T before passing it to
 * the execute action or the optional can-execute predicate; RaiseCanExecuteChanged notifies bound
 * controls to query CanExecute again.
 */
namespace WindowsFirewallControl.Common
{
    public class DelegateCommand<T>
        : System.Windows.Input.ICommand
    {
        public DelegateCommand(System.Action<T> execute)
            : this(execute, null)
        { }

        public DelegateCommand(System.Action<T> execute, System.Predicate<T> canExecute)
        {
            m_Execute = execute;
            m_CanExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            // With no predicate the command is always enabled.
            return m_CanExecute == null ? true : m_CanExecute(ConvertParameter(parameter));
        }

        public void Execute(object parameter)
        {
            m_Execute(ConvertParameter(parameter));
        }

        private static T ConvertParameter(object parameter)
        {
            // A null parameter becomes default(T); otherwise a string "5" becomes 5 for T of int,
            // and inconvertible values throw.
            return parameter != null ? (T)System.Convert.ChangeType(parameter, typeof(T)) : default(T);
        }

        public event System.EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            if ( CanExecuteChanged != null )
            {
                CanExecuteChanged(this, System.EventArgs.Empty);
            }
        }

        private readonly System.Predicate<T> m_CanExecute;
        private readonly System.Action<T> m_Execute;
    }
}
