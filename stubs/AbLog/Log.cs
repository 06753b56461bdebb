// Stand-in for the maker's AbLog library (not served by any registry): a file logger.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using AbCommons.Helper;
using AbCommons.Models;
using AbLog.Enumerations;

namespace AbLog
{
    /// <summary>
    /// Writes one line per entry to &lt;local-data folder&gt;/Logs/&lt;AppName&gt;.log (or the folder handed to
    /// Startup) and keeps the latest lines in memory.
    /// </summary>
    public class Log : AbLog.Interfaces.IAbLog
    {
        private const int BufferSize = 200;
        private readonly object _sync = new object();
        private readonly LinkedList<string> _buffer = new LinkedList<string>();
        private AbLogLevel _level = AbLogLevel.Debug;

        public static Log Instance { get; } = new Log();

        public string Target { get; private set; }

        public void Startup(AppInformation appInformation, AbLogLevel level, string logFolder = null, int minStorageLevel = 0)
        {
            _level = level;
            var name = string.IsNullOrWhiteSpace(appInformation?.AppName) ? "application" : appInformation.AppName;
            var folder = logFolder ?? Path.Combine(ApplicationPathHelper.GetApplicationLocalAppDataPath(appInformation), "Logs");
            Directory.CreateDirectory(folder);
            Target = Path.Combine(folder, name + ".log");
            Info("Log started: " + name + " " + appInformation?.Version);
        }

        public void Debug(object message, Exception exception = null) => Write(AbLogLevel.Debug, message, exception);
        public void Info(object message, Exception exception = null) => Write(AbLogLevel.Info, message, exception);
        public void Warn(object message, Exception exception = null) => Write(AbLogLevel.Warn, message, exception);
        public void Error(object message, Exception exception = null) => Write(AbLogLevel.Error, message, exception);
        public void Fatal(object message, Exception exception = null) => Write(AbLogLevel.Fatal, message, exception);

        public List<string> FetchBufferedLogItems()
        {
            lock (_sync)
                return new List<string>(_buffer);
        }

        private void Write(AbLogLevel level, object message, Exception exception)
        {
            if (level < _level)
                return;
            var line = new StringBuilder()
                .Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")).Append(' ')
                .Append(level.ToString().ToUpperInvariant()).Append(' ')
                .Append(message);
            if (exception != null)
                line.Append(Environment.NewLine).Append(exception);
            var text = line.ToString();
            lock (_sync)
            {
                _buffer.AddLast(text);
                if (_buffer.Count > BufferSize)
                    _buffer.RemoveFirst();
                if (Target != null)
                    File.AppendAllText(Target, text + Environment.NewLine);
            }
        }
    }
}
