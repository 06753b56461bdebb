// Stand-in for the maker's AbBugReporter library (not served by any registry): builds and shows crash reports.
// The maker's report server cannot be had: a report goes to the log and to a message box.
using System;
using System.Windows;
using AbBugReporter.Model.BugReports;
using AbCommons.Models;

namespace AbBugReporter
{
    public static class BugReporter
    {
        public static BugReport CreateBugReport(AppInformation appInformation, Exception exception, string logItems,
            string userEmail, string installationId, string abUserId, string language)
        {
            return new BugReport
            {
                Created = DateTime.Now,
                AppName = appInformation?.AppName,
                AppVersion = appInformation?.Version,
                AppId = appInformation?.AppId,
                OperatingSystem = Environment.OSVersion.VersionString,
                ExceptionType = exception?.GetType().FullName,
                ExceptionMessage = exception?.Message,
                ExceptionDetails = exception?.ToString(),
                LogItems = logItems,
                UserEmail = userEmail,
                InstallationId = installationId,
                AbUserId = abUserId,
                Language = language
            };
        }

        /// <summary>
        /// Writes the report to the log and tells the user in a message box (over owner, or the main window).
        /// modal: wait until the user closes it; otherwise it is queued on the UI thread and this returns.
        /// </summary>
        public static void ShowBugReporterPopup(BugReport bugReport, Window owner, bool modal)
        {
            if (bugReport == null)
                return;
            AbLog.Log.Instance.Fatal(bugReport);
            var text = "An unexpected error occurred: " + bugReport.ExceptionMessage + Environment.NewLine + Environment.NewLine +
                       "The details have been written to the log:" + Environment.NewLine + AbLog.Log.Instance.Target;
            var title = bugReport.AppName + " - Error";

            var application = Application.Current;
            if (application == null)
            {
                MessageBox.Show(text, title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            Action show = () =>
            {
                var window = owner ?? application.MainWindow;
                if (window != null && window.IsVisible)
                    MessageBox.Show(window, text, title, MessageBoxButton.OK, MessageBoxImage.Error);
                else
                    MessageBox.Show(text, title, MessageBoxButton.OK, MessageBoxImage.Error);
            };
            if (modal)
                application.Dispatcher.Invoke(show);
            else
                application.Dispatcher.BeginInvoke(show);
        }
    }
}
