// Stand-in for the maker's AbLog library (not served by any registry): the logger interface.
using System;
using System.Collections.Generic;
using AbCommons.Models;
using AbLog.Enumerations;

namespace AbLog.Commons.Interfaces
{
    public interface IAbLog
    {
        /// <summary>The log file written to.</summary>
        string Target { get; }

        void Startup(AppInformation appInformation, AbLogLevel level, string logFolder = null, int minStorageLevel = 0);

        void Debug(object message, Exception exception = null);
        void Info(object message, Exception exception = null);
        void Warn(object message, Exception exception = null);
        void Error(object message, Exception exception = null);
        void Fatal(object message, Exception exception = null);

        /// <summary>The latest log lines kept in memory, for bug reports.</summary>
        List<string> FetchBufferedLogItems();
    }
}

namespace AbLog.Interfaces
{
    /// <summary>The same logger under the namespace the extension installer imports.</summary>
    public interface IAbLog : AbLog.Commons.Interfaces.IAbLog
    {
    }
}
