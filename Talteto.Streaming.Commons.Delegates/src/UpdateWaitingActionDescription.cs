using Talteto.Core.Commons.Models;

namespace Talteto.Streaming.Commons.Delegates
{
    /// <summary>
    /// Asynchronous methods (start and stop a <see cref="Stream{TService}"/>) can freeze the interface fpr a few seconds, 
    /// this Delegate permit you to inform the user about the internal actions made by the <see cref="AbstractStream{TService}"/> 
    /// so he can wait. 
    /// </summary>
    /// <param name="args">Informations about the current action.</param>
    public delegate void UpdateWaitingActionDescription(UpdateWaitingActionDescriptionEventArgs args);
}
