/*
 * Turns either a BrowserTypes value or a Guid into a new browser instance, and uses SystemBrowser
 * when nothing matches. It can also list a fixed set of browsers. Every call builds fresh
 * instances, and each instance subscribes to language changes and translates its display name in
 * its constructor.
 */
namespace Talteto.Core.Browsers
{
    using AbLanguage.Interface;

    using AbLog.Commons.Interfaces;

    using Talteto.Core.Browsers.Chromium;
    using Talteto.Core.Browsers.Firefox;
    using Talteto.Core.Browsers.Shared;

    using System;
    using System.Collections.Generic;

    public static class BrowserFactory
    {
        public static IBrowser GetBrowser(BrowserTypes browserType, IAbLog logger, ILanguage language)
        {
            switch (browserType)
            {
                case BrowserTypes.Vivaldi: return new Vivaldi(logger, language);
                case BrowserTypes.Chrome: return new GoogleChrome(logger, language);
                case BrowserTypes.Firefox: return new MozillaFirefox(logger, language);
            }

            // Reached for enum values outside the three cases, such as (BrowserTypes)7. The
            // default browser is returned instead of throwing an exception.
            return new SystemBrowser(logger, language);
        }

        public static IBrowser GetBrowser(Guid id, IAbLog logger, ILanguage language)
        {
            // Guid.Empty and any unknown id both give SystemBrowser, so a stored setting with no
            // id opens the default browser.
            if (id == Guid.Empty)
            {
                return new SystemBrowser(logger, language);
            }

            if (id == GoogleChromeId)
            {
                return new GoogleChrome(logger, language);
            }

            if (id == MozillaFirefoxId)
            {
                return new MozillaFirefox(logger, language);
            }

            if (id == VivaldiId)
            {
                return new Vivaldi(logger, language);
            }

            return new SystemBrowser(logger, language);
        }

        /// <summary>
        /// These values equal the Id that each browser class assigns in its constructor. If only
        /// one side changes, lookups by id fall through to SystemBrowser.
        /// </summary>
        public static Guid GoogleChromeId = new Guid("{DAEA1080-7446-46AE-8676-F2C20537F566}");

        public static Guid MozillaFirefoxId = new Guid("{F50C639A-250F-4A62-9800-9831BE93832D}");

        public static Guid VivaldiId = new Guid("{CA7ADF5F-1675-41E2-ACC1-18F208E77823}");

        public static Guid SystemBrowserId = new Guid("{2FE9254B-391D-429A-BBE2-43DD0576355B}");

        /// <summary>
        /// Returns three instances: SystemBrowser first, then MozillaFirefox, then GoogleChrome.
        /// </summary>
        public static IList<BaseBrowser> GetAllBrowsers(IAbLog logger, ILanguage language)
        {
            return new List<BaseBrowser>
            {
                new SystemBrowser(logger, language),
                new MozillaFirefox(logger, language),
                new GoogleChrome(logger, language)
            };
        }
    }
}
