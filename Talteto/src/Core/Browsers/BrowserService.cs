/*
 * Opens a URL in one chosen browser type. It asks BrowserFactory for a fresh instance, checks that
 * the instance's executable is found, and then launches it. If the browser is missing, it logs
 * that and returns false without trying another browser.
 */
namespace Talteto.Core.Browsers
{
    using AbLanguage.Interface;
    using AbLog.Commons.Interfaces;

    public class BrowserService
    {
        public BrowserService(IAbLog logger, ILanguage language)
        {
            _logger = logger;
            _language = language;
        }

        public bool LaunchUrlWithChrome(string url)
        {
            return LaunchSingleBrowser(BrowserTypes.Chrome, url);
        }

        public bool LaunchUrlWithFirefox(string url)
        {
            return LaunchSingleBrowser(BrowserTypes.Firefox, url);
        }

        private bool LaunchSingleBrowser(BrowserTypes browserType, string url)
        {
            var browser = BrowserFactory.GetBrowser(browserType, _logger, _language);
            if (browser.IsInstalled)
            {
                return browser.LaunchUrl(url);
            }

            _logger?.Info("Browser \"" + browser.Name + "\" could not be found.");
            return false;
        }

        /// <summary>
        /// Uses only the Vivaldi type. If that browser is not installed, the result is false.
        /// </summary>
        public bool LaunchUrlChromiumBased(string url)
        {
            return LaunchSingleBrowser(BrowserTypes.Vivaldi, url);
        }

        private IAbLog _logger;
        private ILanguage _language;
    }
}
