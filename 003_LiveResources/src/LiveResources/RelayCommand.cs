/*
 * An ICommand that sends Execute to a stored action and CanExecute to an optional predicate. A
 * missing predicate counts as always executable.
 */
using System;
using System.Windows.Input;

namespace LiveResources
{
    public class RelayCommand : ICommand
    {
        private readonly Predicate<Object> _canExecute;
        private readonly Action<Object> _execute;

        public RelayCommand(Action<Object> execute)
            : this(execute, null)
        {
            _execute = execute;
        }

        public RelayCommand(Action<Object> execute, Predicate<Object> canExecute)
        {
            _canExecute = canExecute;
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            // Handlers are attached to CommandManager.RequerySuggested, so WPF re-queries
            // CanExecute when its own triggers fire, such as input or focus changes.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public Boolean CanExecute(Object parameter)
        {
            // With no predicate the null-coalescing gives true; for example, new
            // RelayCommand(a).CanExecute(x) returns true.
            return _canExecute?.Invoke(parameter) ?? true;
        }

        public void Execute(Object parameter)
        {
            _execute(parameter);
        }
    }
}
