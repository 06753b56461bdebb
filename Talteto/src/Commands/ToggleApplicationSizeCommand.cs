/*
 * Maximizes the main window unless it is already maximized, in which case it returns to normal. A
 * minimized window therefore becomes maximized. It can always execute, yet raises its change event
 * after each toggle.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Talteto.Commands
{
    public class ToggleApplicationSizeCommand : ICommand
    {
        public void Execute(object parameter)
        {
            Application.Current.MainWindow.WindowState = Application.Current.MainWindow.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;
    }
}
