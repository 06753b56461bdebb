using System.Windows.Controls;


namespace Talteto.Radio.Gui.Controls
{
    /// <summary>
    /// Interaction logic for PlayerControl.xaml
    /// </summary>
    public partial class PlayerControl : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML; this control has no behaviour of its own.
        /// </summary>
        public PlayerControl()
        {
            InitializeComponent();
        }
    }
}
