namespace HostPreviewApp.AppLibrary
{
    using System;
    using System.Windows.Input;
    using System.Diagnostics;

    /// <summary>
    /// A command whose sole purpose is to
    /// relay its functionality to other
    /// objects by invoking delegates. The
    /// default return value for the CanExecute
    /// method is 'true'.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> m_execute;
        private readonly Predicate<object> m_canExecute;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="execute">The command</param>
        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="execute">Actual command</param>
        /// <param name="canExecute">Predicate to check whether object can execute</param>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            // Failing in the constructor stops a command being created that would throw only when
            // it is invoked.
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            this.m_execute = execute;
            this.m_canExecute = canExecute;
        }

        /// <summary>
        /// CanExecute predicate.
        /// </summary>
        /// <param name="parameter">Input to command</param>
        /// <returns>True if can execute</returns>
        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            return (this.m_canExecute == null) || this.m_canExecute(parameter);
        }

        /// <summary>
        /// CanExecuteChanged event
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                if (value != null)
                {
                    // When a predicate exists, the handler is hooked to
                    // CommandManager.RequerySuggested so WPF re-queries CanExecute. That event
                    // holds its handlers weakly, so subscribers must keep their own reference.
                    if (null != this.m_canExecute)
                    {
                        CommandManager.RequerySuggested += value;
                    }
                    else
                    {
                        // Without a predicate, CanExecute is always true. The handler is called
                        // once straight away and is never stored, so remove does nothing in that
                        // case.
                        value(null, EventArgs.Empty);
                    }
                }
            }

            remove
            {
                if (null != value)
                {
                    if (null != this.m_canExecute)
                    {
                        CommandManager.RequerySuggested -= value;
                    }
                }
            }
        }

        /// <summary>
        /// Execute command
        /// </summary>
        /// <param name="parameter">Single argument passed to the method wrapped</param>
        public void Execute(object parameter)
        {
            this.m_execute(parameter);
        }
    }
}
