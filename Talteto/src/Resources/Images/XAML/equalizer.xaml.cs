/*
 * Code-behind for a WPF user control whose only runtime work is loading its XAML markup.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Talteto.Resources.Images.XAML
{
    /// <summary>
    /// Interaktionslogik für equalizerbackground.xaml
    /// </summary>
    public partial class equalizer : UserControl
    {
        public equalizer()
        {
            // Named elements from the markup are null until this call has run.
            InitializeComponent();
        }
    }
}
