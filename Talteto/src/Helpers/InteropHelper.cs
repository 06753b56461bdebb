/*
 * Adds a directory to the native library search path of the current process. On Windows this goes
 * through kernel32 SetDllDirectory; on Unix and macOS the directory is appended to the
 * LD_LIBRARY_PATH environment variable. On every other platform the call does nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace Talteto.Helpers
{
    public class InteropHelper
    {
        public const string LD_LIBRARY_PATH = "LD_LIBRARY_PATH";
        
        /// <summary>
        /// The returned success flag is ignored by RegisterLibrariesSearchPath, so a failure is not
        /// reported.
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        private static extern bool SetDllDirectory(string lpPathName);

        public static void RegisterLibrariesSearchPath(string path)
        {
            switch (Environment.OSVersion.Platform)
            {
                case PlatformID.Win32S:
                case PlatformID.Win32Windows:
                case PlatformID.Win32NT:
                    // SetDllDirectory keeps a single extra directory, so each call replaces the
                    // one set by the previous call.
                    SetDllDirectory(path);
                    break;
                case PlatformID.Unix:
                case PlatformID.MacOSX:
                    var old_value = Environment.GetEnvironmentVariable(LD_LIBRARY_PATH);
                    // An unset or blank variable becomes the path itself. The test is a substring
                    // match, so a path contained in a longer entry counts as present.
                    if (string.IsNullOrWhiteSpace(old_value))
                    {
                        // Environment.SetEnvironmentVariable changes only this process's
                        // environment.
                        Environment.SetEnvironmentVariable(LD_LIBRARY_PATH, path);
                    }
                    else if (!old_value.Contains(path))
                    {
                        // For example, "/usr/lib" plus "/opt/x" becomes "/usr/lib:/opt/x" on Unix,
                        // where PathSeparator is ':'.
                        Environment.SetEnvironmentVariable(LD_LIBRARY_PATH, old_value + System.IO.Path.PathSeparator + path);
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
