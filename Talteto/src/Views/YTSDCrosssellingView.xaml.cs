namespace Talteto.Views
{
    /// <summary>
    /// Interaction logic for YTSDCrosssellingView.xaml
    /// </summary>
    public partial class YTSDCrosssellingView
    {
        /// <summary>
        /// Only loads the XAML; no DataContext is set here.
        /// </summary>
        public YTSDCrosssellingView()
        {
            InitializeComponent();
        }
    }
}
