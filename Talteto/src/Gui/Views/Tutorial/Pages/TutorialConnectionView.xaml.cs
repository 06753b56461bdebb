/*
 * Code-behind for the connection tutorial page; it only loads its XAML and adds no logic.
 */
using System.CodeDom;
using System.Windows.Controls;

namespace Talteto.Gui.Views.Tutorial.Pages
{
    /// <summary>
    /// Interaction logic for TutorialConnectionView.xaml
    /// </summary>
    public partial class TutorialConnectionView : UserControl
    {
        public TutorialConnectionView()
        {
            InitializeComponent();
        }
    }
}
