using AbLog.Interfaces;
using Microsoft.Win32;
using System;
using System.Collections.Generic;

namespace Talteto.Streaming.ExtensionInstaller.Installers
{
    /// <summary>
    /// Provides all necessary logic to install and uninstall the talteto chrome extension.
    /// </summary>
    public class ChromeInstaller
    {
        /// <summary>
        /// On a 64-bit OS, GetKeyPath picks Software\Wow6432Node and otherwise Software.
        /// ChromeRegKey's leading backslash lets the two be concatenated, e.g.
        /// "Software\Wow6432Node\Google\Chrome\Extensions".
        /// </summary>
        private const string ExtensionRegkey32Bit = @"Software";
        private const string ExtensionRegkey64Bit = @"Software\Wow6432Node";
        /// <summary>
        /// The extension is registered as a subkey with this name under the Extensions key.
        /// </summary>
        private const string ChromeExtensionId = "kkgbclpocodjecojibeaaglcgndegljl";
        private const string ChromeRegKey = @"\Google\Chrome\Extensions";
        public static IAbLog Logger { get; internal set; }

        /// <summary>
        /// Checks whether the google chrome talteto addon is installed on the current system.
        /// </summary>
        /// <returns></returns>
        public static bool IsChromeAddonInstalled()
        {
            // A missing Extensions key counts as not installed.
            using (var chromeKey = Registry.LocalMachine.OpenSubKey(GetKeyPath() + ChromeRegKey))
            {
                if (chromeKey == null) return false;
                foreach (var key in chromeKey.GetSubKeyNames())
                {
                    if (key == ChromeExtensionId) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Installs the chrome plugin for the local machine.
        /// </summary>
        /// <param name="extensionPath"></param>
        /// <param name="extensionVersion"></param>
        public static void InstallChromeExtension(string extensionPath, string extensionVersion)
        {
            var extPathString = GetKeyPath() + ChromeRegKey; // Path to extension registry key.

            // Every exception is swallowed, including missing write access to HKLM, so the caller
            // gets no sign that the install failed.
            try
            {
                // Try to open the extensions registry key path.
                var chromeKey = Registry.LocalMachine.OpenSubKey(extPathString, true);

                // Create registry path if not present.
                if (chromeKey == null)
                {
                    // Try to create the necessary path to the extensions and install the plugin.
                    chromeKey = CreateRegistryKeyPath(Registry.LocalMachine.OpenSubKey(GetKeyPath(), true), GetRegLevelArrayFromKeyPath(ChromeRegKey));

                    // Cannot install extension. Seems unfortunate to have a lack of administrator privileges.
                    if (chromeKey == null) return;
                }

                // Check if the key is allready present.
                if ((string)chromeKey.GetValue(ChromeExtensionId) != null)
                {
                    try
                    {
                        // Try to remove the old key.
                        chromeKey.DeleteValue(ChromeExtensionId);
                        return;
                    }
                     catch (ArgumentException e)
                    {
                        // It cannot be removed. Seems unfortunate.
                        return;
                    }
                }

                // Create the new key.
                var extensionKey = chromeKey.CreateSubKey(ChromeExtensionId);

                // Set the new key values to install the extension for the local machine.
                extensionKey?.SetValue("Path", extensionPath, RegistryValueKind.String);
                // Together with Path, this value is written into the subkey named by the extension
                // id.
                extensionKey?.SetValue("update_url", "https://clients2.google.com/service/update2/crx", RegistryValueKind.String);
                extensionKey?.SetValue("Version", extensionVersion, RegistryValueKind.String);
            }
            catch (Exception)
            {   // No debug break point for 'normal' user.
            }
            return;
        }

        /// <summary>
        /// Uninstalls the chrome plugin from the local machine.
        /// </summary>
        public static void UninstallChromeExtension()
        {
            var extPathString = GetKeyPath() + ChromeRegKey; // Path to extension registry key.

            try
            {
                // Try to open the extensions registry key path.
                var chromeKey = Registry.LocalMachine.OpenSubKey(extPathString, true);

                // A missing Extensions key means there is nothing to remove.
                if (chromeKey != null)
                {
                    try
                    {
                        // This throws ArgumentException when the subkey does not exist, which is
                        // treated as already removed. A subkey that has children fails here and is
                        // absorbed by the outer catch.
                        chromeKey.DeleteSubKey(ChromeExtensionId);
                    }
                    catch (ArgumentException e)
                    {
                        return;
                    }
                }
            }
            catch (Exception)
            { /* No debug break point for 'normal' user. */ }
        }


        #region private static methods

        private static string GetKeyPath()
        {
            return Environment.Is64BitOperatingSystem ? ExtensionRegkey64Bit : ExtensionRegkey32Bit;
        }

        /// <summary>
        /// Walks down one level per call, opening or creating each name, and returns the deepest
        /// key opened writable. A null rootKey throws ArgumentNullException, which the callers'
        /// catch absorbs.
        /// </summary>
        private static RegistryKey CreateRegistryKeyPath(RegistryKey rootKey, IList<string> regLevelString, int level = 0)
        {
            if (rootKey == null) throw new ArgumentNullException(nameof(rootKey));
            if (regLevelString.Count == level) return rootKey;

            var subKey = rootKey.OpenSubKey(regLevelString[level], true);
            if (subKey == null)
            {
                // The key returned by CreateSubKey is not kept; the level is reopened writable
                // before descending.
                rootKey.CreateSubKey(regLevelString[level]);
                subKey = rootKey.OpenSubKey(regLevelString[level], true);
            }

            return CreateRegistryKeyPath(subKey, regLevelString, level = level + 1);
        }

        /// <summary>
        /// The leading backslash of the callers' paths produces an empty first element.
        /// </summary>
        private static string[] GetRegLevelArrayFromKeyPath(string keyPath)
        {
            return keyPath.Split('\\');
        }
        #endregion

    }
}
