using System.Windows.Controls;

namespace Talteto.Resources.Images.XAML {
	/// <summary>
	/// HelpIcon.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class HelpIcon : UserControl {
		public HelpIcon() {
			// Loads HelpIcon.xaml and assigns the "information" path; without it the control stays
			// empty.
			InitializeComponent();
		}
	}
}
