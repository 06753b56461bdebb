/*
 * Shows dialogs for the UI. Only folder selection is implemented, using the Vista-style folder
 * browser owned by the main window; opening a file returns an empty string and saving throws.
 */
using Ookii.Dialogs.Wpf;

namespace Talteto.Services
{
    public class DialogService : IDialogService
    {
        public string ShowOpenFileDialog()
        {
            return string.Empty;
        }

        public void ShowSaveFileDialog()
        {
            throw new System.NotSupportedException();
        }

        public string ShowOpenFolderDialog(string initialPath = null)
        {
            var dialog = new VistaFolderBrowserDialog
            {
                Description = "Please select a folder:",
                UseDescriptionForTitle = true // This applies to the Vista dialog only, not the old dialog
            };
            
            if (initialPath != null)
                dialog.SelectedPath = initialPath;
            if ((bool)dialog.ShowDialog(System.Windows.Application.Current.MainWindow))
            {
                return dialog.SelectedPath;
            }

            // Cancelling returns an empty string rather than null, so callers test for empty.
            return "";
        }
    }
}
