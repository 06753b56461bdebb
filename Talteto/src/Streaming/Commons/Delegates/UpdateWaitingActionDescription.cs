/*
 * Callback signature carrying arguments for an updated waiting-action description.
 */
namespace Talteto.Streaming.Commons.Delegates
{
    public delegate void UpdateWaitingActionDescription(UpdateWaitingActionDescriptionEventArgs args);
}
