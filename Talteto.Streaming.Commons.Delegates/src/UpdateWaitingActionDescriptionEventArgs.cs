using Talteto.Streaming.Commons.Delegates;

namespace Talteto.Streaming.Commons.Delegates
{
    /// <summary>
    /// Informations used by <see cref="UpdateWaitingActionDescription"/> delegate.
    /// </summary>
    public class UpdateWaitingActionDescriptionEventArgs
    {
        /// <summary>
        /// A status label.
        /// </summary>
        public string Message { get; set; }
    }
}
