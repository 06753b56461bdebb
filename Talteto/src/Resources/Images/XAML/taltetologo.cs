/*
 * Code-behind for a XAML user control; the constructor loads its markup.
 */
namespace Talteto.Resources.Images.XAML
{
    public partial class taltetologo : System.Windows.Controls.UserControl
    {
        public taltetologo()
        {
            InitializeComponent();
        }
    }
}
