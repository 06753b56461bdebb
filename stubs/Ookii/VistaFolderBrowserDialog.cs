// Stand-in for Ookii.Dialogs.Wpf (Vista-style dialogs for WPF; not served by any registry):
// VistaFolderBrowserDialog hands on to .NET Framework's own folder dialog
// (System.Windows.Forms.FolderBrowserDialog), owned by the given WPF window.
using System;
using System.Windows;
using System.Windows.Interop;
using Forms = System.Windows.Forms;

namespace Ookii.Dialogs.Wpf
{
    public class VistaFolderBrowserDialog
    {
        public string Description { get; set; } = "";

        /// <summary>
        /// The Windows Forms dialog of .NET Framework 4.8 has no title of its own to set; the
        /// description is shown inside the dialog either way.
        /// </summary>
        public bool UseDescriptionForTitle { get; set; }

        public string SelectedPath { get; set; } = "";

        public bool? ShowDialog(Window owner)
        {
            using (var dialog = new Forms.FolderBrowserDialog())
            {
                dialog.Description = Description;
                dialog.SelectedPath = SelectedPath ?? "";
                dialog.ShowNewFolderButton = true;

                Forms.DialogResult result = owner == null
                    ? dialog.ShowDialog()
                    : dialog.ShowDialog(new OwnerWindow(new WindowInteropHelper(owner).Handle));

                if (result != Forms.DialogResult.OK)
                    return false;
                SelectedPath = dialog.SelectedPath;
                return true;
            }
        }

        sealed class OwnerWindow : Forms.IWin32Window
        {
            public OwnerWindow(IntPtr handle) { Handle = handle; }
            public IntPtr Handle { get; }
        }
    }
}
