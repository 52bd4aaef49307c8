/*
 * Adapts a delegate, with or without a parameter, to WPF's ICommand so views can bind to
 * view-model actions, with an optional predicate that decides whether the command is enabled. The
 * non-generic subclass fixes the parameter type to object.
 */
using System;
using System.Windows.Input;

namespace Launcher.Studio.Common
{
    // ArgumentType is the type of the parameter passed into the delegate the command binds to
    public class DelegateCommand<ArgumentType> : ICommand where ArgumentType : class
    {
        private System.Predicate<object> _canExecute;
        private Action<ArgumentType> _execute = null;
        private Action _executeNoParams = null;

        public DelegateCommand(Action<ArgumentType> execute,
                       System.Predicate<object> canExecute = null)
        {
            _canExecute = canExecute;
            _execute = execute;
        }

        public DelegateCommand(Action execute,
                       System.Predicate<object> canExecute = null)
        {
            _canExecute = canExecute;
            _executeNoParams = execute;
        }

        /// <summary>
        /// Forwarding to CommandManager.RequerySuggested lets WPF re-query CanExecute on its own
        /// triggers, such as input and focus changes, instead of the command raising the event
        /// itself.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// With no predicate the command is always enabled; the predicate receives the raw, uncast
        /// parameter.
        /// </summary>
        public bool CanExecute(object parameter)
        { return _canExecute == null || _canExecute(parameter); }

        /// <summary>
        /// The parameter delegate wins when it is set. The as cast passes null when the parameter
        /// is not an ArgumentType. If both delegates are null, nothing happens.
        /// </summary>
        public void Execute(object parameter)
        {
            if (_execute != null)
                _execute(parameter as ArgumentType);
            else if (_executeNoParams != null)
                _executeNoParams();
        }
    }

    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action<object> execute,
                       System.Predicate<object> canExecute = null) : base(execute, canExecute)
        { }

        public DelegateCommand(Action execute,
                       System.Predicate<object> canExecute = null) : base(execute, canExecute)
        { }
    }
}
