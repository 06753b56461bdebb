// Stand-in for the maker's AbCommons library (not served by any registry): a delegate command.
using System;
using System.Windows.Input;

namespace AbCommons.Commands
{
    /// <summary>
    /// Runs a delegate; WPF asks CanExecute again whenever CommandManager.RequerySuggested fires.
    /// CommandManager is named only in the event accessors, so the class loads without WPF.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

        public void Execute(object parameter) => _execute(parameter);
    }
}
