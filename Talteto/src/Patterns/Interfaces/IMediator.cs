/*
 * Publish-subscribe hub where callbacks register per token and NotifyColleagues sends an optional
 * argument that defaults to null.
 */
using System;

namespace Talteto.Patterns.Interfaces
{
    public interface IMediator
    {
        void Register(MediatorToken token, Action<object> callback);
        void Unregister(MediatorToken token, Action<object> callback);
        void NotifyColleagues(MediatorToken token, object args = null);
    }
}
