/*
 * Code-behind for a panel that only loads its XAML layout, with no state or behaviour of its own.
 */
using System.Windows.Controls;

namespace Talteto.Commons.Controls.NotificationPanels
{
    /// <summary>
    /// Interaction logic for UpdateNotification.xaml
    /// </summary>
    public partial class UpdateNotification : UserControl
    {
        public UpdateNotification()
        {
            this.InitializeComponent();
        }
    }
}
