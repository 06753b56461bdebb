using System.Windows.Controls;

namespace Talteto.Resources.Images.XAML {
	/// <summary>
	/// HomeIcon.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class HomeIcon : UserControl {
		public HomeIcon() {
			// Loads HomeIcon.xaml and assigns "home_1_"; renaming it in XAML renames the field.
			InitializeComponent();
		}
	}
}
