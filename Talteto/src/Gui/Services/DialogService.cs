/*
 * Implements IDialogService's folder picker with an Ookii Vista folder browser owned by the
 * application's main window.
 */
using System;
using System.Windows;
using AbCommons.Helper;
using AbCommons.Models;
using Microsoft.Win32;
using Ookii.Dialogs.Wpf;
using Talteto.Gui.Services.Interfaces;

namespace Talteto.Gui.Services
{
    public class DialogService : IDialogService
    {
        public string ShowOpenFileDialog()
        {
            return string.Empty;
        }

        public void ShowSaveFileDialog()
        {
            throw new NotSupportedException();
        }

        public string ShowOpenFolderDialog()
        {
            var dlg = new VistaFolderBrowserDialog
            {
                Description = "Please select a folder:",
                UseDescriptionForTitle = true // This applies to the Vista style dialog only, not the old dialog.
            };
            // The dialog is modal to the main window, and a confirmed choice returns the selected
            // path.
            if ((bool)dlg.ShowDialog(Application.Current.MainWindow))
            {
                return dlg.SelectedPath;
            }

            // Cancelling returns an empty string, so callers test for empty rather than null.
            return "";
        }
    }
}
