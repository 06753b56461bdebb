/*
 * Code-behind for the Google Play Music tutorial page; it only loads its XAML and holds no logic.
 */
using System.CodeDom;
using System.Windows.Controls;

namespace Talteto.Gui.Views.Tutorial.Pages
{
    /// <summary>
    /// Interaction logic for TutorialGooglePlayMusicView.xaml
    /// </summary>
    public partial class TutorialGooglePlayMusicView : UserControl
    {
        public TutorialGooglePlayMusicView()
        {
            InitializeComponent();
        }
    }
}
