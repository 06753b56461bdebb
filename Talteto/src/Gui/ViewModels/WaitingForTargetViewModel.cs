/*
 * Shows what the current streaming source is waiting for and lets the user stop the wait. A
 * WaitingForTarget message supplies the source, and the bound text reads its description live. The
 * cancel command only broadcasts CancelWaitingForTarget for other parts to act on.
 */
using AbCommons.Commands;
using AbCommons.ViewModels;
using Talteto.Gui.Patterns;
using Talteto.Streaming.Commons.Interfaces;
using System.Windows.Input;

namespace Talteto.Gui.ViewModels
{
    public class WaitingForTargetViewModel : BaseViewModel
    {
        private string _streamingSourceWaitingAction;
        private IBaseAudioStreamingSource _audioStreamingSource;

        public ICommand CancelWaitForTargetCommand { get; set; }

        public string StreamingSourceWaitingAction
        {
            get
            {
                // Empty when no source has arrived or its description is blank, so the view never
                // shows null.
                return this._audioStreamingSource != null &&
                    !string.IsNullOrWhiteSpace(this._audioStreamingSource.WaitingActionDescription) ?
                        this._audioStreamingSource.WaitingActionDescription : string.Empty;
            }
        }

        public WaitingForTargetViewModel()
        {
            CancelWaitForTargetCommand = new RelayCommand(CancelWaitForTarget);
            Mediator.Register(MediatorToken.WaitingForTarget, NewTarget);
        }

        internal void UpdateTranslation()
        {
            // Raising the change makes bindings re-read the description, so text that changed with
            // the language is shown again.
            this.InvokePropertyChanged("StreamingSourceWaitingAction");
        }

        private void NewTarget(object obj)
        {
            this._audioStreamingSource = obj as IBaseAudioStreamingSource;
            UpdateTranslation();
        }

        private void CancelWaitForTarget(object obj)
        {
            Mediator.NotifyColleagues(MediatorToken.CancelWaitingForTarget);
        }
    }
}
