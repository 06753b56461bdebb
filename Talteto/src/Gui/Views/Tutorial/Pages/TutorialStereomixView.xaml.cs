/*
 * Code-behind for the Stereomix tutorial page; it only loads the XAML markup and adds no
 * behaviour.
 */
using System.CodeDom;
using System.Windows.Controls;

namespace Talteto.Gui.Views.Tutorial.Pages
{
    /// <summary>
    /// Interaction logic for TutorialStereomixView.xaml
    /// </summary>
    public partial class TutorialStereomixView : UserControl
    {
        public TutorialStereomixView()
        {
            InitializeComponent();
        }
    }
}
