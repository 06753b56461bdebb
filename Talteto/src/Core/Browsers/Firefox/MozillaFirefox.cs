/*
 * Finds firefox.exe through the App Paths registry entries. It decides whether the extension is
 * present by reading the profile list and then the default profile's add-on list. The extension
 * check runs in a fixed order: executable found, profile folder, profiles.ini, a section marked
 * Default=1, that section's Path key, and extensions.json. Any missing step returns false.
 */
namespace Talteto.Core.Browsers.Firefox
{
    using AbLog.Commons.Interfaces;
    using AbLanguage.Interface;

    using Shared;

    using IniParser;

    using Microsoft.Win32;

    using System;
    using System.IO;
    using System.Linq;

    public class MozillaFirefox : BaseBrowser
    {
        public override Guid Id { get; }

        public override string Name { get; }

        public MozillaFirefox(IAbLog logger, ILanguage language) : base(logger, language)
        {
            Id = new Guid("{F50C639A-250F-4A62-9800-9831BE93832D}");
            Name = nameof(MozillaFirefox);
            Init();
        }

        public override string GetBrowserPath()
        {
            try
            {
                string browserPath = null;
                // The default value of an App Paths key holds the executable path. The per-user
                // key is tried when the machine-wide one is absent or points at a missing file.
                var registryValue = Registry.GetValue(
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\firefox.exe",
                    null, null);
                if (registryValue != null)
                {
                    browserPath = (string)registryValue;
                }

                if (string.IsNullOrEmpty(browserPath) || !File.Exists(browserPath))
                {
                    registryValue = Registry.GetValue(
                        @"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\firefox.exe",
                        null, null);
                    if (registryValue != null)
                    {
                        browserPath = (string)registryValue;
                    }
                }

                if (!string.IsNullOrEmpty(browserPath) && File.Exists(browserPath))
                {
                    return browserPath;
                }
            }
            catch (Exception e)
            {
                this._logger?.Error("Couldn't fetch the path", e);
                return string.Empty;
            }

            return string.Empty;
        }

        public override bool IsTaltetoExtensionInstalled()
        {
            if (!IsInstalled)
            {
                return false;
            }

            // profiles.ini and the profile folders are looked up under the roaming application
            // data folder, not the local one.
            var profileDirectory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                @"Mozilla\Firefox\");
            if (!Directory.Exists(profileDirectory))
            {
                return false;
            }

            var profileIni = Path.Combine(profileDirectory, "profiles.ini");
            if (!File.Exists(profileIni))
            {
                return false;
            }

            var parser = new FileIniDataParser();
            var data = parser.ReadFile(profileIni);
            var sections = data.Sections;
            // Picks the first section that has a key named default, in any letter case, whose
            // value is exactly "1", for example [Profile0] with Default=1. If no section matches,
            // section is null.
            var section = sections
                .Where(o => o.Keys.Any(d => d.KeyName.ToLowerInvariant() == "default" && d.Value == "1"))
                .FirstOrDefault();
            if (section == null ||
                section.Keys == null ||
                section.Keys.Count == 0)
            {
                return false;
            }

            // Path is combined with the profile folder: Path=Profiles/ab.default resolves under
            // Mozilla\Firefox\Profiles\ab.default. If Path is absolute, Path.Combine drops the
            // profile folder and uses Path as it is.
            var relativePath = section.Keys["Path"];
            if (string.IsNullOrWhiteSpace(relativePath))
            {
                return false;
            }

            var addonsRegistry = Path.Combine(profileDirectory, relativePath, "extensions.json");
            if (!File.Exists(addonsRegistry))
            {
                return false;
            }

            // The whole add-on list is lowercased and searched for the extension's name as plain
            // text. The JSON is not parsed, so a match anywhere in the file counts.
            return File.ReadAllText(addonsRegistry).ToLowerInvariant().Contains("talteto title discover");
        }
    }
}
