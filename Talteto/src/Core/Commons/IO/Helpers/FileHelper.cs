using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using AbLog.Commons.Interfaces;

namespace Talteto.Core.Commons.IO.Helpers
{
    public static class FileHelper
    {
        /// <summary>
        /// Files matching searchPattern in directory and all its sub-folders. A folder that cannot
        /// be read is logged and skipped; a missing directory gives no files.
        /// </summary>
        public static List<string> GetFiles(string directory, string searchPattern, IAbLog log)
        {
            var files = new List<string>();
            if (!Directory.Exists(directory))
                return files;

            try
            {
                files.AddRange(Directory.GetFiles(directory, searchPattern));
                foreach (var subDirectory in Directory.GetDirectories(directory))
                    files.AddRange(GetFiles(subDirectory, searchPattern, log));
            }
            catch (Exception ex)
            {
                log?.Error($"Unable to enumerate files in {directory}.", ex);
            }

            return files;
        }

        /// <summary>
        /// Processes that hold the file open, found through the Windows Restart Manager. Where
        /// there is no Restart Manager (not Windows) nothing is reported as locking.
        /// </summary>
        public static List<Process> WhoIsLocking(string path)
        {
            var processes = new List<Process>();
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return processes;

            var key = Guid.NewGuid().ToString();
            if (RmStartSession(out uint handle, 0, key) != 0)
                throw new Exception("Could not begin restart session. Unable to determine file locker.");

            try
            {
                const int ERROR_MORE_DATA = 234;
                uint pnProcInfo = 0;
                uint lpdwRebootReasons = 0;
                string[] resources = { path };

                if (RmRegisterResources(handle, (uint)resources.Length, resources, 0, null, 0, null) != 0)
                    throw new Exception("Could not register resource.");

                int res = RmGetList(handle, out uint pnProcInfoNeeded, ref pnProcInfo, null, ref lpdwRebootReasons);
                if (res == ERROR_MORE_DATA)
                {
                    var processInfo = new RM_PROCESS_INFO[pnProcInfoNeeded];
                    pnProcInfo = pnProcInfoNeeded;

                    res = RmGetList(handle, out pnProcInfoNeeded, ref pnProcInfo, processInfo, ref lpdwRebootReasons);
                    if (res != 0)
                        throw new Exception("Could not list processes locking resource.");

                    for (int i = 0; i < pnProcInfo; i++)
                    {
                        try
                        {
                            processes.Add(Process.GetProcessById(processInfo[i].Process.dwProcessId));
                        }
                        catch (ArgumentException)
                        {
                            // The process has ended in the meantime.
                        }
                    }
                }
                else if (res != 0)
                {
                    throw new Exception("Could not list processes locking resource. Failed to get size of result.");
                }
            }
            finally
            {
                RmEndSession(handle);
            }

            return processes;
        }

        #region Restart Manager
        private const int CCH_RM_MAX_APP_NAME = 255;
        private const int CCH_RM_MAX_SVC_NAME = 63;

        [StructLayout(LayoutKind.Sequential)]
        private struct RM_UNIQUE_PROCESS
        {
            public int dwProcessId;
            public System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct RM_PROCESS_INFO
        {
            public RM_UNIQUE_PROCESS Process;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCH_RM_MAX_APP_NAME + 1)]
            public string strAppName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCH_RM_MAX_SVC_NAME + 1)]
            public string strServiceShortName;
            public int ApplicationType;
            public uint AppStatus;
            public uint TSSessionId;
            [MarshalAs(UnmanagedType.Bool)]
            public bool bRestartable;
        }

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmRegisterResources(uint pSessionHandle, uint nFiles, string[] rgsFilenames, uint nApplications, [In] RM_UNIQUE_PROCESS[] rgApplications, uint nServices, string[] rgsServiceNames);

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Auto)]
        private static extern int RmStartSession(out uint pSessionHandle, int dwSessionFlags, string strSessionKey);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmEndSession(uint pSessionHandle);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmGetList(uint dwSessionHandle, out uint pnProcInfoNeeded, ref uint pnProcInfo, [In, Out] RM_PROCESS_INFO[] rgAffectedApps, ref uint lpdwRebootReasons);
        #endregion
    }
}
