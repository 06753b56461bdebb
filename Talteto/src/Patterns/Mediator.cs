/*
 * Process-wide singleton for publish and subscribe, keyed by MediatorToken. Register adds
 * Action<object> callbacks to a list for each token, and NotifyColleagues calls every callback for
 * a token in registration order, synchronously on the caller's thread, passing the given argument.
 * Unregister removes a callback by delegate equality. Logging stays off until InitLog supplies a
 * logger, and tokens in the blacklist are never logged.
 */
using System;
using System.Collections.Generic;
using AbLog.Commons.Interfaces;
using Talteto.Patterns.Interfaces;

namespace Talteto.Patterns
{
    public sealed class Mediator : IMediator
    {
        /// <summary>
        /// Lazy's default mode builds the single instance once, even when several threads reach
        /// Instance first.
        /// </summary>
        private static readonly Lazy<Mediator> _lazy = new Lazy<Mediator>(() => new Mediator());

        private readonly IDictionary<MediatorToken, List<Action<object>>> _plDict = new Dictionary<MediatorToken, List<Action<object>>>();
        /// <summary>
        /// These tokens are published without a log entry.
        /// </summary>
        private static readonly HashSet<MediatorToken> _tokenLogBlacklist = new HashSet<MediatorToken>()
        {
            MediatorToken.SongDataUpdated,
            MediatorToken.SettingsChanged,
            MediatorToken.ProgressConversionNotification,
            MediatorToken.ProgressNormalizationNotification,
        };

        private IAbLog _log;

        public static Mediator Instance => _lazy.Value;

        private Mediator()
        {

        }

        /// <summary>
        /// A callback is dropped if one with the same method name and declaring type, on an object
        /// of the same type, is already registered for the token, even when it targets another
        /// object instance. So a method of a base class is registered once for each derived type.
        /// </summary>
        public void Register(MediatorToken token, Action<object> callback)
        {
            if (!_plDict.ContainsKey(token))
            {
                var list = new List<Action<object>>();

                list.Add(callback);
                _plDict.Add(token, list);
            }
            else
            {
                var isInList = false;
                foreach (var item in _plDict[token])
                {
                    if (item.Method.Name == callback.Method.Name && item.Method.DeclaringType.FullName == callback.Method.DeclaringType.FullName
                        && item.Target?.GetType() == callback.Target?.GetType())
                        isInList = true;
                }

                if (!isInList)
                    _plDict[token].Add(callback);
            }
        }

        /// <summary>
        /// Removal uses delegate equality, meaning the same method and target. A token with no
        /// list, or a callback that is not registered, is ignored, and only the first match is
        /// removed.
        /// </summary>
        public void Unregister(MediatorToken token, Action<object> callback)
        {
            if (_plDict.ContainsKey(token))
                _plDict[token].Remove(callback);
        }

        public void NotifyColleagues(MediatorToken token, object args = null)
        {
            if(!_tokenLogBlacklist.Contains(token))
                _log?.Info($"Publishing mediator token: {token} ({args})");

            if (_plDict.ContainsKey(token))
            {
                // This loop walks the live list. If a callback registers or unregisters on the
                // same token while it runs, the list changes and the foreach throws
                // InvalidOperationException.
                foreach (var item in _plDict[token])
                {
                    item.Invoke(args);
                }
            }
        }

        /// <summary>
        /// Being internal, the logger can only be set from this assembly; a later call replaces it.
        /// </summary>
        internal void InitLog(IAbLog log)
        {
            _log = log;
        }
    }
}
