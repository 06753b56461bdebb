/*
 * Minimizes the main window and then raises its change event. It can execute only while the main
 * window isn't already minimized.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Talteto.Commands
{
    public class MinimizeApplicationCommand : ICommand
    {
        public void Execute(object parameter)
        {
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter)
        {
            return !(Application.Current.MainWindow.WindowState == WindowState.Minimized);
        }

        public event EventHandler CanExecuteChanged;
    }
}
