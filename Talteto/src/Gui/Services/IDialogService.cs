/*
 * Declares open-file, open-folder and save-file dialogs; only the two open dialogs return a
 * string.
 */
namespace Talteto.Gui.Services
{
    public interface IDialogService
    {
        string ShowOpenFileDialog();
        string ShowOpenFolderDialog();
        void ShowSaveFileDialog();
    }
}
