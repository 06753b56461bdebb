/*
 * Declares the browser kinds the factory can build and the contract every browser offers:
 * identity, translated name, install check, URL launch and extension check.
 */
namespace Talteto.Core.Browsers
{
    using System;

    public enum BrowserTypes
    {
        Vivaldi = 0,
        Chrome = 1,
        Firefox = 2
    }

    public interface IBrowser
    {
        Guid Id { get; }

        string DisplayName { get; set; }

        string Name { get; }

        bool IsInstalled { get; }

        string GetBrowserPath();

        bool LaunchUrl(string url);

        bool IsTaltetoExtensionInstalled();
    }
}
