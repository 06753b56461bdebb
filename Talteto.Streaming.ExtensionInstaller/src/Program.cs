/*
 * Reads two command-line arguments, a verb (install or uninstall) and a target (chrome, firefox or
 * all), and passes the target to the matching ChromeInstaller and FirefoxInstaller static methods.
 * Before it reads them, Main builds an AppInformation from the settings defaults, starts the
 * shared log with it and gives that log to both installers' Logger properties. Install hands each
 * installer a path made of the application directory and a fixed file name, plus a fixed version
 * string. Uninstall needs no path and only names the browser. Exceptions that reach Main are
 * logged and not rethrown.
 */
using System;
using System.IO;
using System.Reflection;
using System.Configuration;
using AbLog.Enumerations;
using AbCommons.Helper;
using AbCommons.Models;
using AbLog.Interfaces;


namespace Talteto.Streaming.ExtensionInstaller
{
    using ExtensionInstaller = Talteto.Streaming.ExtensionInstaller.Installers;

    class Program
    {
        /// <summary>
        /// Install joins each file name onto the application directory, and the version strings
        /// reach the installers unchanged. A Chrome install therefore points at &lt;app
        /// dir&gt;\talteto_chrome_0.4.48.crx with version 0.4.48.
        /// </summary>
        private static string CHROME_EXT_VERSION = "0.4.48";
        private static string FIREFOX_EXT_VERSION = "0.4.48";
        private static string CHROME_FILENAME = "talteto_chrome_0.4.48.crx";
        private static string FIREFOX_FILENAME = "talteto_title_discover-0.4.48-an+fx-windows.xpi";

        static void Main(string[] args)
        {
            try
            {
                var inf = GenerateSmallAppInformation(Properties.Settings.Default.Properties);

                // The log is started before anything else so that the argument checks and the
                // installers below can write to it.
                AbLog.Log.Instance.Startup(inf, AbLogLevel.Debug, minStorageLevel: 50);

                ExtensionInstaller.ChromeInstaller.Logger = AbLog.Log.Instance;
                ExtensionInstaller.FirefoxInstaller.Logger = AbLog.Log.Instance;

                AbLog.Log.Instance?.Info("Starting Streaming Extension Install");

                Console.WriteLine("Talteto Streaming Extension Installer");
                Console.WriteLine("for Mozilla Firefox and Google Chrome");

                // Environment.Exit ends the process at once, so the switch below never runs with
                // fewer or more than two arguments: each verb needs its target.
                if (args.Length < 2)
                {
                    AbLog.Log.Instance?.Error("Too few arguments.");
                    Console.WriteLine("Error: Too few arguments.");
                    Environment.Exit(-2);
                }
                if (args.Length > 2)
                {
                    AbLog.Log.Instance?.Error("Too many arguments.");
                    Console.WriteLine("Error: Too many arguments.");
                    Environment.Exit(-3);
                }

                // Verb and target are lowercased, so "INSTALL Chrome" runs Install("chrome"). Any
                // other verb matches no case, does nothing and still logs "Done.".
                switch (args[0].ToLower())
                {
                    case "install":
                        AbLog.Log.Instance?.Info("Starting Install");
                        Console.WriteLine("Installing...");
                        Install(args[1].ToLower());
                        break;
                    case "uninstall":
                        AbLog.Log.Instance?.Info("Starting UnInstall");
                        Console.WriteLine("Uninstalling...");
                        UnInstall(args[1].ToLower());
                        break;
                }

                AbLog.Log.Instance?.Info("Done.");
            }
            catch (Exception ex)
            {
                // The logging call gets its own try so that a failure while logging cannot escape
                // Main.
                try
                {
                    AbLog.Log.Instance?.Error("Error while performing task.", ex);
                }
                catch { /* nothing to do */ }
            }
        }


        /// <summary>
        /// Copies each string-typed setting's default value into the AppInformation property of the
        /// same name, e.g. AppName "Talteto". Non-string settings and names with no matching
        /// property are skipped.
        /// </summary>
        public static AppInformation GenerateSmallAppInformation(SettingsPropertyCollection properties)
        {
            AppInformation result = new AppInformation();
            foreach (SettingsProperty prop in properties)
            {
                if (prop.PropertyType == typeof(string))
                {
                    var type = typeof(AppInformation);
                    // A setting with no property of the same name is skipped here instead of
                    // causing a null dereference on the next line.
                    if (type.GetProperty(prop.Name) != null)
                    {
                        type.GetProperty(prop.Name).SetValue(result, prop.DefaultValue);
                    }
                }
            }


            return result;
        }



        private static void Install(string target)
        {
            // Any other target returns before touching the registry, so "edge" installs nothing.
            if (target != "chrome" && target != "firefox" && target != "all")
                return;

            // "all" runs both branches, Chrome first. Both installer methods catch their own
            // exceptions, so a failed Chrome install does not stop Firefox.
            if (target == "all" || target == "chrome")
            {
                ExtensionInstaller.ChromeInstaller.InstallChromeExtension(Path.Combine(ApplicationHelper.GetApplicationPath(), CHROME_FILENAME), CHROME_EXT_VERSION);
            }

            if (target == "all" || target == "firefox")
            {
                ExtensionInstaller.FirefoxInstaller.InstallFirefoxExtension(Path.Combine(ApplicationHelper.GetApplicationPath(), FIREFOX_FILENAME), FIREFOX_EXT_VERSION);
                return;
            }
        }

        private static void UnInstall(string target)
        {
            // This is the same target filter as Install, so an unknown target uninstalls nothing.
            if (target != "chrome" && target != "firefox" && target != "all")
                return;

            if (target == "all" || target == "chrome")
            {
                ExtensionInstaller.ChromeInstaller.UninstallChromeExtension();
            }

            if (target == "all" || target == "firefox")
            {
                ExtensionInstaller.FirefoxInstaller.UninstallFirefoxExtension();
                return;
            }
        }
    }
}
