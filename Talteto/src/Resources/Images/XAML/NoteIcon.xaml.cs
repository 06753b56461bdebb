using System.Windows.Controls;

namespace Talteto.Resources.Images.XAML {
	/// <summary>
	/// NoteIcon.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class NoteIcon : UserControl {
		public NoteIcon() {
			// Loads NoteIcon.xaml and assigns the "music_1_" path; skipping it leaves that field
			// null.
			InitializeComponent();
		}
	}
}
