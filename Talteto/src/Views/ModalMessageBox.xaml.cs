using System.Windows;
using System.Windows.Media.Animation;

namespace Talteto.Views
{
    /// <summary>
    /// Interaction logic for ModalMessageBox.xaml
    /// </summary>
    public partial class ModalMessageBox
    {
        /// <summary>
        /// Only loads the XAML; no DataContext is set here.
        /// </summary>
        public ModalMessageBox()
        {
            InitializeComponent();
        }
    }
}
