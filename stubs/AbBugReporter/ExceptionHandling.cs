// Stand-in for the maker's AbBugReporter library (not served by any registry): hooks on the exception events.
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using AbBugReporter.Interfaces;
using AbLog.Commons.Interfaces;

namespace AbBugReporter.Interfaces
{
    /// <summary>The handlers that SetupExceptionHandling attaches.</summary>
    public interface IExceptionHandler
    {
        void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e);
        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e);
        void CurrentDomainOnFirstChanceException(object sender, FirstChanceExceptionEventArgs e);
        void Application_ThreadException(object sender, ThreadExceptionEventArgs e);
        void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e);
    }
}

namespace AbBugReporter
{
    public static class AbBugReporterDefault
    {
        /// <summary>
        /// Attaches the handler to the application's dispatcher, the AppDomain (unhandled and first-chance
        /// exceptions), Windows Forms' thread exceptions and, when handleUnobservedTaskExceptions, to tasks
        /// whose exception nobody observed.
        /// </summary>
        public static void SetupExceptionHandling(Application application, IExceptionHandler handler, bool handleUnobservedTaskExceptions)
        {
            if (handler == null)
                throw new ArgumentNullException(nameof(handler));
            if (application != null)
                application.DispatcherUnhandledException += handler.Dispatcher_UnhandledException;
            AppDomain.CurrentDomain.UnhandledException += handler.CurrentDomain_UnhandledException;
            AppDomain.CurrentDomain.FirstChanceException += handler.CurrentDomainOnFirstChanceException;
            System.Windows.Forms.Application.ThreadException += handler.Application_ThreadException;
            if (handleUnobservedTaskExceptions)
                TaskScheduler.UnobservedTaskException += handler.TaskScheduler_UnobservedTaskException;
        }

        /// <summary>A handler that logs each exception and hands it to showBugReporter.</summary>
        public static IExceptionHandler GetDefaultExceptionHandler(Action<Exception> showBugReporter, IAbLog log)
        {
            return new DefaultExceptionHandler(showBugReporter, log);
        }

        private class DefaultExceptionHandler : IExceptionHandler
        {
            private readonly Action<Exception> _show;
            private readonly IAbLog _log;

            public DefaultExceptionHandler(Action<Exception> show, IAbLog log)
            {
                _show = show;
                _log = log;
            }

            public void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
            {
                // Handled: the program keeps running after the report.
                e.Handled = true;
                Report("Unhandled exception on the UI thread.", e.Exception);
            }

            public void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
            {
                Report("Unhandled exception" + (e.IsTerminating ? " (terminating)." : "."), e.ExceptionObject as Exception);
            }

            public void CurrentDomainOnFirstChanceException(object sender, FirstChanceExceptionEventArgs e)
            {
                // Most first-chance exceptions are caught later; they are not reported.
            }

            public void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
            {
                Report("Unhandled Windows Forms exception.", e.Exception);
            }

            public void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
            {
                e.SetObserved();
                foreach (var inner in e.Exception.Flatten().InnerExceptions)
                    Report("Unobserved task exception.", inner);
            }

            private void Report(string message, Exception exception)
            {
                _log?.Fatal(message, exception);
                try
                {
                    _show?.Invoke(exception);
                }
                catch (Exception ex)
                {
                    _log?.Error("Showing the bug report failed.", ex);
                }
            }
        }
    }
}
