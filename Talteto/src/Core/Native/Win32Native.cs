/*
 * Declares the Windows LoadLibrary function for platform invoke and a helper that turns a zero
 * handle into an exception. The helper runs the given function and returns its result when it is
 * non-zero. A zero result throws an Exception whose inner Win32Exception carries the thread's last
 * Win32 error code.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Talteto.Core.Native
{
    public static class Win32Native
    {
        /// <summary>
        /// SetLastError = true lets Marshal.GetLastWin32Error read this call's error afterwards.
        /// The file name is marshalled as an ANSI string.
        /// </summary>
        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Ansi)]
        public static extern IntPtr LoadLibrary(
            [MarshalAs(UnmanagedType.LPStr)] string lpFileName);


        /// <summary>
        /// GetLastWin32Error reports the last P/Invoke error on the calling thread, so the wrapped
        /// function should end with the native call being checked.
        /// </summary>
        public static IntPtr Win32ExceptionWrap(Func<IntPtr> win32Function)
        {
            var result = win32Function();
            if (result == IntPtr.Zero)
            {
                var lastError = Marshal.GetLastWin32Error();
                var innerException = new Win32Exception(lastError);
                // The raw code is also stored under the key "LastWin32Error" in the inner
                // exception's Data.
                innerException.Data.Add("LastWin32Error", lastError);
                throw new Exception("Error while running native function.", innerException);
            }
            return result;
        }
    }
}
