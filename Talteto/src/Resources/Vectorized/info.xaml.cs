/*
 * Code-behind for the Info WPF user control; all of its content is in the XAML, which
 * InitializeComponent loads when the control is constructed.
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
    /// Interaction logic for info.xaml
    /// </summary>
    public partial class Info : UserControl
    {
        public Info()
        {
            InitializeComponent();
        }
    }
}
