/*
 * Browser contract covering identity, install state, executable path, opening a URL with a success
 * flag, and an extension check.
 */
using System;

namespace Talteto.Core.Browsers
{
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
