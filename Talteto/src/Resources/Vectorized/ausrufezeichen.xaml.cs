/*
 * Code-behind for a WPF user control whose visual content is defined entirely in its XAML; the
 * constructor only loads that markup.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace Talteto.Resources.Vectorized
{
    /// <summary>
    /// Interaction logic for ausrufezeichen.xaml
    /// </summary>
    public partial class ausrufezeichen : UserControl
    {
        public ausrufezeichen()
        {
            InitializeComponent();
        }
    }
}
