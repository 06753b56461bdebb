/*
 * Stands for the operating system's default browser. It always counts as installed, has no
 * executable path, and passes URLs to InternetHelper.OpenUrl instead of starting a process itself.
 * The factory returns it for unknown types and ids.
 */
namespace Talteto.Core.Browsers
{
    using AbCommons.Helper;

    using AbLog.Commons.Interfaces;

    using AbLanguage.Interface;

    using Talteto.Core.Browsers.Shared;

    using System;

    public class SystemBrowser : BaseBrowser
    {
        public override Guid Id { get; }

        public override string Name { get; }

        public override bool IsInstalled => true;

        public SystemBrowser(IAbLog logger, ILanguage language) : base(logger, language)
        {
            // Must match BrowserFactory.SystemBrowserId.
            Id = new Guid("{2FE9254B-391D-429A-BBE2-43DD0576355B}");
            Name = nameof(SystemBrowser);
            Init();
        }

        /// <summary>
        /// The null path is never used for a launch, because LaunchUrl is overridden and
        /// IsInstalled is fixed to true.
        /// </summary>
        public override string GetBrowserPath()
        {
            return null;
        }

        public override bool IsTaltetoExtensionInstalled()
        {
            return false;
        }

        public override bool LaunchUrl(string url)
        {
            return InternetHelper.OpenUrl(url);
        }
    }
}
