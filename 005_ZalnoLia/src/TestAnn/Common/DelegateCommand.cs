using System;
using System.Windows.Input;

namespace TestAnn.Common
{
    /// <summary>
    /// ArgumentType must be a class because Execute converts the parameter with 'as'. A parameter
    /// of any other type arrives as null.
    /// </summary>
    public class DelegateCommand<ArgumentType> : ICommand where ArgumentType : class
    {
        #region Fields
        Predicate<object> _canExecute;
        Action<ArgumentType> _execute = null;
        Action _executeNoParams = null;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new instance of a delegate command with ArgumentType.
        /// </summary>
        /// <param name="execute">
        /// Delegate to execute when Execute is called on the command. This can be null to just hook up a 
        ///  CanExecute delegate.
        /// </param>
        public DelegateCommand(Action<ArgumentType> execute, Predicate<object> canExecute = null)
        {
            // With no canExecute predicate, CanExecute always returns true.
            _canExecute = canExecute;
            _execute = execute;
        }
        /// <summary>
        /// Creates a new instance of a delegate command without arguments.
        /// </summary>
        /// <param name="execute">
        /// Delegate to execute when Execute is called on the command. This can be null to just hook up a 
        ///  CanExecute delegate.
        /// </param>
        public DelegateCommand(Action execute, Predicate<object> canExecute = null)
        {
            _canExecute = canExecute;
            _executeNoParams = execute;
        }
        #endregion

        #region ICommand Members
        public event EventHandler CanExecuteChanged
        {
            // Handlers are forwarded to CommandManager.RequerySuggested, so WPF re-queries
            // CanExecute on input and focus changes. This class never raises the event itself.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            // Each constructor sets only one of the two delegates, and the typed one wins if set.
            // When both are null, Execute does nothing.
            if (_execute != null)
                _execute(parameter as ArgumentType);
            else if (_executeNoParams != null)
                _executeNoParams();
        }
        #endregion
    }

    /// <summary>
    /// This class allows creating ICommand classes in an MVVM friendly way.
    /// </summary>
    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action<object> execute, Predicate<object> canExecute = null) : base(execute, canExecute) { }
        public DelegateCommand(Action execute, Predicate<object> canExecute = null) : base(execute, canExecute) { }
    }
}
