/*
 * Closes the main window when one exists; otherwise it switches to explicit shutdown mode and
 * shuts the application down. CanExecute always returns true.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Talteto.Commands
{
    public class CloseApplicationCommand : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            if (Application.Current.MainWindow != null)
            {
                Application.Current.MainWindow.Close();
            }
            else
            {
                Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// The empty add and remove keep no handlers, so this command never raises the event.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }
    }
}
