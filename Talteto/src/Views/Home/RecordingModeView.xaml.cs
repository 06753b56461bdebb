/*
 * Creates the recording-mode view model and filters the text typed into the view's text boxes.
 */
using Talteto.ViewModels.Home;
using System.Text.RegularExpressions;
using Talteto.Patterns;
using System.Windows.Controls;
using AbCommons.Models;
using AbDefault;

namespace Talteto.Views.Home
{
    public partial class RecordingModeView
    {
        private RecordingModeViewModel _recordingModeViewModel;

        public RecordingModeView()
        {
            InitializeComponent();
            _recordingModeViewModel = new RecordingModeViewModel(AbstractApplication.Log, Mediator.Instance);
            DataContext = _recordingModeViewModel;
        }

        /// <summary>
        /// Removes every character except ASCII letters, digits, spaces and backslashes, then
        /// restores the caret index. For example, typing '!' after 'ab' leaves 'ab'. Assigning Text
        /// re-enters this handler, which then finds nothing left to remove.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            int selectionStart = textBox.SelectionStart;
            textBox.Text = Regex.Replace(textBox.Text, @"[^0-9a-zA-Z \\]", "");
            textBox.SelectionStart = selectionStart;
        }
    }
}
