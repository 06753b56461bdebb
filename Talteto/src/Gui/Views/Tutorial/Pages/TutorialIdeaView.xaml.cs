/*
 * Code-behind for the idea tutorial page; it only loads the XAML markup and adds no behaviour.
 */
using System.CodeDom;
using System.Windows.Controls;

namespace Talteto.Gui.Views.Tutorial.Pages
{
    /// <summary>
    /// Interaction logic for TutorialIdeaView.xaml
    /// </summary>
    public partial class TutorialIdeaView : UserControl
    {
        public TutorialIdeaView()
        {
            InitializeComponent();
        }
    }
}
