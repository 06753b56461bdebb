/*
 * Forwards every message request to InternalMessageBoxHelper, with the shorter overloads filling
 * in an empty title and, where needed, a default image. Each overload wraps the caller's optional
 * delegate in a lambda, so the box's result reaches the caller only through that delegate, and a
 * null delegate simply drops it.
 */
using System.Windows;
using AbGui.Controls.Dialogs.InternalMessageBox;
using Talteto.Gui.Services.Delegates;
using Talteto.Gui.Services.Enums;
using Talteto.Gui.Services.Interfaces;

namespace Talteto.Gui.Services
{
    public class MessageBoxService : IMessageBoxService
    {
        /// <summary>
        /// Untitled overloads pass string.Empty as the title to the titled ones.
        /// </summary>
        public void ShowAsync(string text, MessageBoxResultDelegate? messageBoxResultDelegate = null)
        {
            ShowAsync(string.Empty, text, messageBoxResultDelegate);
        }

        public void ShowAsync(string text, MessageBoxButton buttons, MessageBoxResultDelegate? messageBoxResultDelegate = null)
        {
            ShowAsync(string.Empty, text, buttons, messageBoxResultDelegate);
        }

        public void ShowAsync(string text, MessageBoxServiceImage image, MessageBoxButton buttons, MessageBoxResultDelegate? messageBoxResultDelegate = null)
        {
            ShowAsync(string.Empty, text, image, buttons, messageBoxResultDelegate);
        }

        /// <summary>
        /// No image or buttons are passed here, so the helper's own defaults apply.
        /// </summary>
        public void ShowAsync(string title, string text, MessageBoxResultDelegate? messageBoxResultDelegate = null)
        {
            InternalMessageBoxHelper.Show(title, text, result =>
            {
                messageBoxResultDelegate?.Invoke(result);
            });
        }

        public void ShowAsync(string title, string text, MessageBoxButton buttons, MessageBoxResultDelegate? messageBoxResultDelegate = null)
        {
            // Without an explicit image the box shows the Information icon.
            InternalMessageBoxHelper.Show(title, text, InternalMessageBoxImage.Information, buttons, result =>
            {
                messageBoxResultDelegate?.Invoke(result);
            });
        }

        public void ShowAsync(string title, string text, MessageBoxServiceImage image, MessageBoxButton buttons, MessageBoxResultDelegate? messageBoxResultDelegate = null)
        {
            // Each service image maps to the helper image of the same name. A value outside the
            // enum, such as a cast integer, falls back to Information.
            InternalMessageBoxImage img = image switch
            {
                MessageBoxServiceImage.None => InternalMessageBoxImage.None,
                MessageBoxServiceImage.Error => InternalMessageBoxImage.Error,
                MessageBoxServiceImage.Question => InternalMessageBoxImage.Question,
                MessageBoxServiceImage.Warning => InternalMessageBoxImage.Warning,
                MessageBoxServiceImage.Information => InternalMessageBoxImage.Information,
                _ => InternalMessageBoxImage.Information
            };

            InternalMessageBoxHelper.Show(title, text, img, buttons, result =>
            {
                messageBoxResultDelegate?.Invoke(result);
            });
        }
    }
}
