/*
 * Wraps a delegate, with an optional predicate deciding whether it may run, as a WPF ICommand for
 * binding.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace Burst_Analyzer
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute) : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            // The action is required; the predicate may be null.
            if (execute == null)
                throw new ArgumentNullException("execute");
            _execute = execute;
            _canExecute = canExecute;
        }

        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // Without a predicate the command can always run.
            return _canExecute == null || _canExecute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            // Changes come from CommandManager.RequerySuggested, so WPF re-queries CanExecute on
            // its own triggers such as input and focus changes, with no explicit raise.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
} /* end of namespace Burst_Analyzer */
