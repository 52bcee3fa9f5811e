/*
 * Wraps delegates as a WPF ICommand. Execute passes its argument to the action, and CanExecute
 * asks the optional predicate, returning true when none was given.
 */
namespace XmlVifEditor
{
    using System;
    using System.Windows.Input;

    public class RelayCommand : ICommand
    {
        private readonly Action<object> m_Execute;
        private readonly Predicate<object> m_CanExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            this.m_Execute = execute ?? throw new ArgumentNullException("RelayCommand: execute parameter is null.");
            this.m_CanExecute = canExecute;
        }

        public bool CanExecute(object parameters) =>
            this.m_CanExecute == null || this.m_CanExecute(parameters);

        /// <summary>
        /// Handlers are attached to CommandManager.RequerySuggested, so WPF re-queries CanExecute
        /// on its own input events instead of this class raising the event.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public void Execute(object parameters) => this.m_Execute(parameters);
    }
}
