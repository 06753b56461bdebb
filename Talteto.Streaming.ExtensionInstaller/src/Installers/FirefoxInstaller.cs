using AbLog.Interfaces;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using IO = System.IO;

namespace Talteto.Streaming.ExtensionInstaller.Installers
{
    /// <summary>
    /// A helper class for installing mozilla firefox addons.
    /// </summary>
    public class FirefoxInstaller
    {
        private const string ExtensionRegkey32Bit = @"Software";
        private const string ExtensionRegkey64Bit = @"Software\Wow6432Node";
        /// <summary>
        /// Registered as a value name, not a subkey, under Extensions; its data is the path to the
        /// package file.
        /// </summary>
        private const string FirefoxExtensionId = @"{8C679308-89F3-402C-9323-8D9B3B6D57B2}";
        private const string FirefoxRegKey = @"\Mozilla\Firefox\Extensions";
        public static IAbLog Logger { get; internal set; }

        /// <summary>
        /// Determines whether the talteto addon is registered on the local machine.
        /// </summary>
        /// <returns></returns>
        public static bool IsFirefoxAddonInstalled()
        {
            // The branch choice here must match the one in install and uninstall, or a registered
            // addon is reported as missing.
            if (Environment.Is64BitOperatingSystem)
            {
                // Registry64 makes "Software" the native 64-bit branch regardless of process
                // bitness. Software\Wow6432Node in this view is the 32-bit branch, which is used
                // when no 64-bit Firefox is found.
                var regKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                var extPath64BitString = IsFirefox64BitVersionInstalled() ? ExtensionRegkey32Bit : ExtensionRegkey64Bit;

                using (var firefoxKey = regKey.OpenSubKey(extPath64BitString + FirefoxRegKey))
                {
                    if (firefoxKey == null) return false;

                    var keys = firefoxKey.GetValueNames();

                    foreach (var key in keys)
                    {
                        if (key == FirefoxExtensionId)
                        {
                            return true;
                        }
                    }
                }
            }
            else
            {
                // A 32-bit OS has a single Software branch.
                var regKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

                using (var firefoxKey = regKey.OpenSubKey(ExtensionRegkey32Bit + FirefoxRegKey))
                {
                    if (firefoxKey == null) return false;

                    var keys = firefoxKey.GetValueNames();

                    foreach (var key in keys)
                    {
                        if (key == FirefoxExtensionId)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Installs the firefox plugin for the local machine.
        /// </summary>
        /// <param name="extensionPath"></param>
        /// <param name="extensionVersion"></param>
        public static void InstallFirefoxExtension(string extensionPath, string extensionVersion)
        {
            try
            {
                var extPathString = @""; // Path to extension registry key
                string extPathBaseString; // Base path of the extension registry key
                RegistryKey regKey;

                // This selection of view and base path is repeated in IsFirefoxAddonInstalled and
                // UninstallFirefoxExtension, and the three must stay in step.
                if (Environment.Is64BitOperatingSystem)
                {
                    regKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                    extPathBaseString = IsFirefox64BitVersionInstalled() ? ExtensionRegkey32Bit : ExtensionRegkey64Bit;

                    extPathString = extPathBaseString + FirefoxRegKey;
                }
                else
                {
                    extPathBaseString = ExtensionRegkey32Bit;
                    extPathString = extPathBaseString + FirefoxRegKey;
                    regKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                }

                // Get the key path.
                var firefoxKey = regKey.OpenSubKey(extPathString, true);

                // Ensure the key path exist.
                if (firefoxKey == null)
                {
                    // Try to create the path and install the extension.
                    firefoxKey = CreateRegistryKeyPath(regKey.OpenSubKey(extPathBaseString, true), GetRegLevelArrayFromKeyPath(FirefoxRegKey));

                    // Cannot install extension. Seems unfortunate to have a lack of administrator privileges.
                    if (firefoxKey == null) return;
                }

                // SetValue overwrites an existing entry, so running install again replaces the
                // stored path instead of failing.
                firefoxKey.SetValue(FirefoxExtensionId, extensionPath);

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Uninstalls the firefox addon by deleting the registry value from the local machine.
        /// </summary>
        public static void UninstallFirefoxExtension()
        {
            try
            {
                string key;
                RegistryKey regKey;

                if (Environment.Is64BitOperatingSystem)
                {
                    regKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                    var extPath64BitString = IsFirefox64BitVersionInstalled() ? ExtensionRegkey32Bit : ExtensionRegkey64Bit;

                    key = extPath64BitString + FirefoxRegKey;
                }
                else
                {
                    key = ExtensionRegkey32Bit + FirefoxRegKey;
                    regKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                }

                #region uninstall extension

                // Opened writable for the delete; a missing key means nothing is registered.
                var firefoxKey = regKey.OpenSubKey(key, true);

                if (firefoxKey != null)
                {
                    try
                    {
                        // DeleteValue throws ArgumentException when the value is absent; that case
                        // is treated as already uninstalled.
                        firefoxKey.DeleteValue(FirefoxExtensionId);
                    }
                    catch (ArgumentException e)
                    {
                        return;
                    }
                }

                #endregion
            }
            catch (Exception e)
            {
                // No debug break point!
            }
        }

        /// <summary>
        /// Determines if 64-bit version of Mozilla Firefox is installed.
        /// </summary>
        /// <returns>True if 64-bit version of Mozilla Firefox is installed.</returns>
        public static bool IsFirefox64BitVersionInstalled()
        {
            // On a 32-bit OS the short-circuit skips the uninstall-key scan entirely.
            return Environment.Is64BitOperatingSystem && Is64BitMozillaFirefoxInstalled();
        }

        /// <summary>
        /// Determines if 64-bit version of Mozilla Firefox is installed.
        /// </summary>
        /// <returns>True if 64-bit version of Mozilla Firefox is installed.</returns>
        public static bool Is64BitMozillaFirefoxInstalled()
        {
            // The property is stored in UNINSTALL section of Software registry key.
            var regKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            // Only the 64-bit view's Uninstall key is scanned; if it is missing, the result is
            // false.
            var uninstallKey = regKey.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall");

            if (uninstallKey == null) return false;

            // Go over all installed program keys to find the one corresponding to Mozilla Firefox.
            foreach (string uninstallKeyName in uninstallKey.GetSubKeyNames())
            {
                var subKey = uninstallKey.OpenSubKey(uninstallKeyName);

                if (subKey == null)
                    continue;

                // Check value of InstallLocation - corresponding property of Mozilla Firefox key.
                string installDirValue = ExtractStringValue(subKey, "InstallLocation");

                // Entries without InstallLocation, or whose directory no longer exists, are
                // skipped so stale uninstall entries cannot match.
                if (installDirValue == null) continue;
                // Directory should exist in case of corresponding installation.
                if (!IO.Directory.Exists(installDirValue)) continue;

                // FF Nightly shares the same install location... "DisplayName" contains "Firefox Nightly...".
                string displayName = ExtractStringValue(subKey, "DisplayName");
                // A case-sensitive substring test on DisplayName: a name such as "Mozilla Firefox
                // 60.0 (x64 en-US)" matches, while one containing x86 does not.
                if (displayName != null && displayName.Contains("Firefox") && displayName.Contains("x64"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Extracts string value for specified key, at the given registry key.
        /// </summary>
        /// <param name="key">Registry key.</param>
        /// <param name="valueName">Value name.</param>
        /// <returns>String value for specified key.</returns>
        private static string ExtractStringValue(RegistryKey key, string valueName)
        {
            // ToString lets non-string value kinds compare as text; null means the value is
            // absent.
            var result = key.GetValue(valueName);
            if (result != null) return result.ToString();
            return null;
        }

        #region private static methods

        private static string GetKeyPath()
        {
            return Environment.Is64BitOperatingSystem ? ExtensionRegkey64Bit : ExtensionRegkey32Bit;
        }

        /// <summary>
        /// Same recursive walk as in ChromeInstaller; the result is the deepest key, opened
        /// writable.
        /// </summary>
        private static RegistryKey CreateRegistryKeyPath(RegistryKey rootKey, IList<string> regLevelString, int level = 0)
        {
            if (rootKey == null) throw new ArgumentNullException(nameof(rootKey));
            if (regLevelString.Count == level) return rootKey;

            var subKey = rootKey.OpenSubKey(regLevelString[level], true);
            if (subKey == null)
            {
                rootKey.CreateSubKey(regLevelString[level]);
                subKey = rootKey.OpenSubKey(regLevelString[level], true);
            }

            return CreateRegistryKeyPath(subKey, regLevelString, level = level + 1);
        }

        private static string[] GetRegLevelArrayFromKeyPath(string keyPath)
        {
            return keyPath.Split('\\');
        }
        #endregion
    }
}
