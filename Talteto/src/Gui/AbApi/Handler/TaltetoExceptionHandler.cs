/*
 * Sends unhandled exceptions from the WPF dispatcher, the app domain, thread exceptions and
 * unobserved tasks to one bug-report popup. ShowBugReporterUI gathers the registered user's email
 * and id, the selected language name and any buffered log lines, builds a report and shows it.
 * Dispatcher and task exceptions are marked handled, while app-domain exceptions show the report
 * on the UI thread and then kill the process.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using AbApi.Models;
using AbBugReporter;
using AbBugReporter.Interfaces;
using AbCommons.Models;
using AbLanguage;
using AbLog.Interfaces;
using AbRegistration.Model.Api;

namespace Talteto.Gui.AbApi.Handler
{
    internal class TaltetoExceptionHandler : IExceptionHandler
    {
        private readonly AppInformation _appInformation;
        private readonly IAbLog _logger;

        public TaltetoExceptionHandler(AppInformation appInformation, IAbLog logger = null)
        {
            _appInformation = appInformation;
            _logger = logger;
        }

        public void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking it handled stops WPF from ending the application.
            e.Handled = true;
            ShowBugReporterUI(e.Exception);
        }

        public void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var exc = (Exception)e.ExceptionObject;
            // Invoke runs synchronously on the UI thread, so Kill runs only after
            // ShowBugReporterUI returns.
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                ShowBugReporterUI(exc);
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }));
        }

        public void CurrentDomainOnFirstChanceException(object sender, System.Runtime.ExceptionServices.FirstChanceExceptionEventArgs e)
        {
        }

        public void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            ShowBugReporterUI(e.Exception);
        }

        public void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // SetObserved keeps the exception from escalating; Handle returning true reports each
            // inner exception separately.
            e.SetObserved();
            e.Exception.Handle(ex =>
            {
                ShowBugReporterUI(ex);
                return true;
            });
        }

        public void ShowBugReporterUI(Exception e)
        {
            string userEmail = null;
            string abUserId = null;
            string selectedLanguage = null;
            var regUser = RegistrationApi.GetUser();
            if (regUser != null)
            {
                userEmail = regUser.Email;
                abUserId = regUser.AbUserId;
            }

            if (LanguageHelper.Instance.SelectedLanguage != null)
            {
                selectedLanguage = LanguageHelper.Instance.SelectedLanguage.LanguageName;
            }

            var logItemsString = "";
            // Log lines are joined by newlines; the string stays empty without a logger or
            // buffered items.
            if(_logger != null) if (_logger.FetchBufferedLogItems().Count > 0) logItemsString = string.Join(Environment.NewLine, _logger?.FetchBufferedLogItems().ToArray());
            var report = BugReporter.CreateBugReport(_appInformation, e, logItemsString, userEmail, "installationId", abUserId,
                selectedLanguage);
            BugReporter.ShowBugReporterPopup(report, null, true);
        }
    }
}
