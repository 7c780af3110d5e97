using System;
using System.Windows.Input;

namespace lanbenia.wpfbase.commands
{
    /// <summary>
    /// A command of a dialog that runs an action with the command parameter; it can always execute.
    /// </summary>
    public class ActionDlgCommand : ICommand
    {
        private readonly Action<object> _execute;

        public ActionDlgCommand(Action<object> execute)
        {
            _execute = execute;
        }

        /// <summary>
        /// Never raised, since the command can always execute.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute(parameter);
    }
}
