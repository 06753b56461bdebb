/*
 * Declares a token-keyed publish/subscribe contract: callbacks register per token, and
 * notifications may pass one argument.
 */
using System;

namespace Talteto.Gui.Patterns.Interfaces
{
    public interface IMediator
    {
        void Register(MediatorToken token, Action<object> callback);
        void Unregister(MediatorToken token, Action<object> callback);
        void NotifyColleagues(MediatorToken token);
        void NotifyColleagues(MediatorToken token, object args);
    }
}
