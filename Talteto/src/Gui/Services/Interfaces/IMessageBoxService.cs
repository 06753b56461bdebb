/*
 * Declares six void ShowAsync overloads for showing a message, optionally with a title, image and
 * buttons; a result reaches the caller only through the optional MessageBoxResultDelegate
 * callback.
 */
using Talteto.Gui.Services.Delegates;
using Talteto.Gui.Services.Enums;
using System.Windows;

namespace Talteto.Gui.Services.Interfaces
{
    public interface IMessageBoxService
    {
        void ShowAsync(string text, MessageBoxResultDelegate messageBoxResultDelegate = null);

        void ShowAsync(string text, MessageBoxButton buttons, MessageBoxResultDelegate messageBoxResultDelegate = null);

        void ShowAsync(string text, MessageBoxServiceImage image, MessageBoxButton buttons, MessageBoxResultDelegate messageBoxResultDelegate = null);

        /// <summary>
        /// A call with two string arguments binds here, with the first as the title, not to the
        /// text-only overload.
        /// </summary>
        void ShowAsync(string title, string text, MessageBoxResultDelegate messageBoxResultDelegate = null);

        void ShowAsync(string title, string text, MessageBoxButton buttons, MessageBoxResultDelegate messageBoxResultDelegate = null);

        void ShowAsync(string title, string text, MessageBoxServiceImage image, MessageBoxButton buttons, MessageBoxResultDelegate messageBoxResultDelegate = null);
    }
}
