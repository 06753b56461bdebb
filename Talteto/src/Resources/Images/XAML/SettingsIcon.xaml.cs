using System.Windows.Controls;

namespace Talteto.Resources.Images.XAML {
	/// <summary>
	/// SettingsIcon.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class SettingsIcon : UserControl {
		public SettingsIcon() {
			// Loads SettingsIcon.xaml and assigns the "setting" path; without it nothing is drawn.
			InitializeComponent();
		}
	}
}
