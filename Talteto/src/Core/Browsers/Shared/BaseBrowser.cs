/*
 * Supplies the behaviour shared by concrete browsers. A browser counts as installed when its
 * executable path is non-empty, URLs are launched by starting that executable, and the display
 * name is translated and refreshed when the language changes. Subclasses set Id and Name and then
 * call Init. Equals and GetHashCode use only Id, so two instances of the same browser compare
 * equal.
 */
namespace Talteto.Core.Browsers.Shared
{
    using AbLanguage.Interface;

    using AbLog.Commons.Interfaces;

    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;

    public abstract class BaseBrowser : IBrowser, INotifyPropertyChanged
    {
        public abstract Guid Id { get; }

        public abstract string Name { get; }

        public abstract string GetBrowserPath();

        public abstract bool IsTaltetoExtensionInstalled();

        public virtual bool IsInstalled => !string.IsNullOrEmpty(GetBrowserPath());

        public string DisplayName { get; set; }

        public BaseBrowser(IAbLog logger, ILanguage language)
        {
            _logger = logger;
            _language = language;
            // A null language throws here, so every browser needs a language instance.
            _language.LanguageChanged += _language_LanguageChanged;
        }

        /// <summary>
        /// Derived constructors must call this after setting Name. Name is abstract and still null
        /// while the base constructor runs. Example: Name "GoogleChrome" reads key
        /// "Talteto.Core.Browsers.GoogleChrome" from section "Talteto.Core.Browsers".
        /// </summary>
        protected void Init()
        {
            DisplayName = _language.GetTranslation("Talteto.Core.Browsers", "Talteto.Core.Browsers." + Name);
        }

        private void _language_LanguageChanged(AbLanguage.Model.LanguageMeta newLanguage)
        {
            // Uses the same section and key as Init, then raises PropertyChanged so that bound
            // views show the new text.
            DisplayName = _language.GetTranslation("Talteto.Core.Browsers", "Talteto.Core.Browsers." + Name);
            this.InvokePropertyChanged(nameof(DisplayName));
        }

        public virtual bool LaunchUrl(string url)
        {
            var browserPath = string.Empty;
            try
            {
                browserPath = GetBrowserPath();
                // A null or empty path, for example because the registry entry is gone, stops the
                // launch with false before any process is created.
                if (string.IsNullOrEmpty(browserPath))
                {
                    this._logger?.Error("Got empty browserPath, could not launch browser.");
                    return false;
                }

                var browser = new Process();
                browser.StartInfo = new ProcessStartInfo(browserPath);
                // The URL is wrapped in double quotes so spaces stay part of one argument, and any
                // embedded quotes become %22. For example, a"b becomes "a%22b". A null URL starts
                // the browser with no arguments.
                browser.StartInfo.Arguments = url == null ? null : "\"" + url.Replace("\"", "%22") + "\"";
                browser.Start();
            }
            catch (Exception e)
            {
                _logger?.Error("Error while launching browser in path \"" + browserPath + "\".", e);
                // Start failures are logged together with the path and reported as false rather
                // than thrown.
                return false;
            }

            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void InvokePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public override string ToString()
        {
            // Uses the type name when no translation was set.
            return DisplayName ?? base.ToString();
        }

        protected IAbLog _logger;

        private ILanguage _language;

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            var browser = obj as BaseBrowser;
            if (browser == null)
            {
                return false;
            }

            return this.Id.Equals(browser.Id);
        }

        public override int GetHashCode()
        {
            return this.Id.GetHashCode();
        }
    }
}
