/*
 * Base class for the application's view models. It stores the log and the mediator, and during
 * construction it registers the subclass's shutdown handling and its custom mediator listeners.
 * Subscribe runs from this constructor, so each subclass's RegisterCustomListeners executes before
 * that subclass's own constructor body. It may therefore register callbacks but must not read
 * fields that the subclass constructor assigns. When the mediator later publishes
 * ApplicationShutdown, OnApplicationShutdown calls the subclass's Shutdown. Both hooks ignore
 * NotImplementedException and log any other exception, so a failing subclass hook does not break
 * construction or the shutdown message.
 */
using AbCommons.ViewModels;
using AbLog.Commons.Interfaces;
using Talteto.Patterns.Interfaces;
using System;
using Talteto.Patterns;

namespace Talteto.ViewModels.Base
{
    public abstract class TaltetoViewModel : BaseViewModel
    {
        private readonly IMediator _mediator;
        private readonly IAbLog _log;

        public abstract void RegisterCustomListeners();
        public abstract void Shutdown();

        protected IMediator Mediator => _mediator;

        protected IAbLog Log => _log;

        public TaltetoViewModel(IAbLog log, IMediator mediator)
        {
            this._mediator = mediator;
            this._log = log;
            Subscribe();
        }

        /// <summary>
        /// Registers the custom listeners of the inheriting class, and its Shutdown for the
        /// application's shutdown.
        /// </summary>
        public virtual void Subscribe()
        {
            // The null-conditional lets a view model be built without a mediator. Register and
            // NotifyColleagues below dereference the mediator directly, so a throw from them
            // inside RegisterCustomListeners lands in the generic catch and is only logged.
            _mediator?.Register(MediatorToken.ApplicationShutdown, OnApplicationShutdown);
            try
            {
                // A subclass may throw NotImplementedException here to opt out of custom
                // listeners. That exception is dropped silently, while any other exception is
                // logged.
                RegisterCustomListeners();
            }
            catch (NotImplementedException)
            {
            }
            catch (Exception ex)
            {
                // Cannot use static AbstractApplication.Log here because subclasses may pass a custom IAbLog
                _log?.Error("Error while registering custom listeners in ViewModel.", ex);
            }
        }

        public void NotifyColleagues(MediatorToken token, object content = null)
        {
            _mediator.NotifyColleagues(token, content);
        }

        public void Register(MediatorToken token, Action<object> callback)
        {
            _mediator.Register(token, callback);
        }

        [Obsolete("Use Log?.Debug() instead to preserve call site info.")]
        public void Debug(object message, Exception exception = null) => _log?.Debug(message, exception);

        [Obsolete("Use Log?.Info() instead to preserve call site info.")]
        public void Info(object message, Exception exception = null) => _log?.Info(message, exception);

        [Obsolete("Use Log?.Warn() instead to preserve call site info.")]
        public void Warn(object message, Exception exception = null) => _log?.Warn(message, exception);

        [Obsolete("Use Log?.Error() instead to preserve call site info.")]
        public void Error(object message, Exception exception = null) => _log?.Error(message, exception);

        [Obsolete("Use Log?.Fatal() instead to preserve call site info.")]
        public void Fatal(object message, Exception exception = null) => _log?.Fatal(message, exception);

        /// <summary>
        /// Invoke the shutdown procedure of an model
        /// </summary>
        private void OnApplicationShutdown(object obj)
        {
            try
            {
                // As with registration, NotImplementedException from Shutdown is ignored and other
                // exceptions are logged, so the mediator's shutdown message does not fail.
                Shutdown();
            }
            catch (NotImplementedException)
            {
                // for developer notification purposes only
            }
            catch (Exception ex)
            {
                _log?.Error("Error while executing Shutdown handler in ViewModel.", ex);
            }
        }
    }
}
