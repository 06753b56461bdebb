/*
 * Opens file and folder pickers, and the folder picker accepts an optional starting path.
 */
using Microsoft.Win32;

namespace Talteto.Services
{
    public interface IDialogService
    {
        string ShowOpenFileDialog();
        string ShowOpenFolderDialog(string initialPath = null);
        void ShowSaveFileDialog();
    }
}
