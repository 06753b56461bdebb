/*
 * Backs a yes/no/cancel confirmation dialog. The title and message are bindable properties, and
 * each of the three commands raises ButtonClicked with the matching MessageBoxResult, so the
 * message box host learns which button was pressed.
 */
using AbCommons.Commands;
using AbCommons.ViewModels;
using AbGui.Controls.Dialogs.AbMessageBox.Interfaces;
using System.Windows;
using System.Windows.Input;

namespace Talteto.ViewModels.Dialogs
{
    public sealed class UserConfirmationDialogViewModel : BaseViewModel, IAbMessageBoxResultCommand
    {
        private string _confirmationTitle;
        private string _confirmationMessage;

        public string ConfirmationTitle
        {
            get => _confirmationTitle; 
            set => SetProperty(ref _confirmationTitle, value);
        }

        public string ConfirmationMessage
        {
            get => _confirmationMessage; 
            set => SetProperty(ref _confirmationMessage, value);
        }

        public ICommand YesCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand NoCommand { get; }
        public event ButtonClicked ButtonClicked;

        public UserConfirmationDialogViewModel()
        {
            // The command parameter is ignored. With no ButtonClicked subscriber, pressing any
            // button does nothing.
            YesCommand = new RelayCommand((c) => { ButtonClicked?.Invoke(this, new MessageBoxResultArgs(MessageBoxResult.Yes)); });
            CancelCommand = new RelayCommand((c) => { ButtonClicked?.Invoke(this, new MessageBoxResultArgs(MessageBoxResult.Cancel)); });
            NoCommand = new RelayCommand((c) => { ButtonClicked?.Invoke(this, new MessageBoxResultArgs(MessageBoxResult.No)); });
        }
    }
}
