/*
 * Runs the built extension installer under mono as a separate process and reads the browser
 * entries it leaves below Software\Wow6432Node in HKEY_LOCAL_MACHINE. It installs both entries,
 * uninstalls them one at a time, and checks the exit codes for wrong argument counts.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Talteto.Tests
{
    /// <summary>
    /// Runs the built installer as its own process and reads what it leaves in the registry
    /// (Mono keeps an emulated one).
    /// </summary>
    public class ExtensionInstallerTest
    {
        private const string ChromeKey = @"Software\Wow6432Node\Google\Chrome\Extensions\kkgbclpocodjecojibeaaglcgndegljl";
        private const string FirefoxKey = @"Software\Wow6432Node\Mozilla\Firefox\Extensions";
        private const string FirefoxId = "{8C679308-89F3-402C-9323-8D9B3B6D57B2}";

        /// <summary>
        /// Standard output is read to the end before waiting, so a full pipe cannot stall the
        /// installer; only the exit code is returned.
        /// </summary>
        private static int RunInstaller(params string[] args)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Talteto.Streaming.ExtensionInstaller.exe");
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(start))
            {
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>
        /// Returns null when the key is missing, as it is after uninstall, or when the value is not
        /// a string.
        /// </summary>
        private static string ChromeValue(string name = "Path")
        {
            using (var key = Registry.LocalMachine.OpenSubKey(ChromeKey))
                return key?.GetValue(name) as string;
        }

        private static string FirefoxPath()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(FirefoxKey))
                return key?.GetValue(FirefoxId) as string;
        }

        [Fact]
        public void InstallAndUninstallWriteAndRemoveTheBrowserEntries()
        {
            // A 64-bit Windows has this key; the installers write below it.
            Registry.LocalMachine.CreateSubKey(@"Software\Wow6432Node")?.Close();

            Assert.Equal(0, RunInstaller("install", "all"));
            Assert.EndsWith("talteto_chrome_0.4.48.crx", ChromeValue());
            Assert.Equal("0.4.48", ChromeValue("Version"));
            Assert.EndsWith("talteto_title_discover-0.4.48-an+fx-windows.xpi", FirefoxPath());

            Assert.Equal(0, RunInstaller("uninstall", "chrome"));
            Assert.Null(ChromeValue());
            // Uninstalling one target leaves the other target's entry in place.
            Assert.NotNull(FirefoxPath());

            // An upper-case verb is still accepted.
            Assert.Equal(0, RunInstaller("UNINSTALL", "firefox"));
            Assert.Null(FirefoxPath());
        }

        [Fact]
        public void WrongArgumentCountsEndWithTheirCodes()
        {
            // Exit codes -2 and -3 as a byte; a verb needs its target.
            Assert.Equal(254, RunInstaller());
            Assert.Equal(254, RunInstaller("install"));
            Assert.Equal(253, RunInstaller("install", "chrome", "firefox"));
        }
    }
}
