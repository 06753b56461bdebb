/*
 * Code-behind for the confirmation dialog: the constructor only loads the XAML-defined content and
 * adds nothing else.
 */
using System.Windows;
using System.Windows.Controls;
using AbDefault;
using Talteto.ViewModels;

namespace Talteto.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for UserConfirmationDialog.xaml
    /// </summary>
    public partial class UserConfirmationDialog
    {
        public UserConfirmationDialog()
        {
            InitializeComponent();
        }
    }
}
