// Stand-in for the maker's AbBugReporter library (not served by any registry): a crash report.
using System;
using System.Text;

namespace AbBugReporter.Model.BugReports
{
    public class BugReport
    {
        public DateTime Created { get; set; }
        public string AppName { get; set; }
        public string AppVersion { get; set; }
        public string AppId { get; set; }
        public string OperatingSystem { get; set; }
        public string ExceptionType { get; set; }
        public string ExceptionMessage { get; set; }
        /// <summary>The whole exception (Exception.ToString(): inner exceptions and stack traces).</summary>
        public string ExceptionDetails { get; set; }
        public string LogItems { get; set; }
        public string UserEmail { get; set; }
        public string InstallationId { get; set; }
        public string AbUserId { get; set; }
        public string Language { get; set; }

        public override string ToString()
        {
            return new StringBuilder()
                .AppendLine("Bug report " + Created.ToString("yyyy-MM-dd HH:mm:ss"))
                .AppendLine("Program: " + AppName + " " + AppVersion + " (id " + AppId + ", installation " + InstallationId + ")")
                .AppendLine("System: " + OperatingSystem + ", language " + Language)
                .AppendLine("User: " + UserEmail + " " + AbUserId)
                .AppendLine(ExceptionType + ": " + ExceptionMessage)
                .AppendLine(ExceptionDetails)
                .AppendLine("Log:")
                .Append(LogItems)
                .ToString();
        }
    }
}
