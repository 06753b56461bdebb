// Stand-in for the maker's AbApi library (not served by any registry): hands a reply's events to their handlers.
using System;
using System.Collections.Generic;
using AbApi.Interfaces;
using AbApi.Models;
using AbApi.Models.DataTransferObjects;
using AbLog.Commons.Interfaces;

namespace AbApi.Helper
{
    public class AbApiResponseExecution
    {
        private readonly Dictionary<ApiEventHandler, IAbApiEventHandler> _eventHandlers;

        public AbApiResponseExecution(Dictionary<ApiEventHandler, IAbApiEventHandler> eventHandlers)
        {
            _eventHandlers = new Dictionary<ApiEventHandler, IAbApiEventHandler>();
            if (eventHandlers != null)
                foreach (var pair in eventHandlers)
                    _eventHandlers[pair.Key] = pair.Value;
        }

        /// <summary>Sets (or replaces) the handler of one event type.</summary>
        public void RegisterEventHandler(ApiEventHandler eventType, IAbApiEventHandler handler)
        {
            _eventHandlers[eventType] = handler;
        }

        /// <summary>Runs the registered handler of each event in order; an event without handler is skipped.</summary>
        public void Execute(IEnumerable<KeyValuePair<ApiEventHandler, AbApiEventData>> events, IAbLog log)
        {
            foreach (var item in events)
            {
                if (!_eventHandlers.TryGetValue(item.Key, out var handler) || handler == null)
                {
                    log?.Warn("AbApi: no handler for event " + item.Key + ".");
                    continue;
                }
                try
                {
                    handler.Data = item.Value;
                    handler.Logger = log;
                    handler.Execute();
                }
                catch (Exception ex)
                {
                    log?.Error("AbApi: handler for event " + item.Key + " failed.", ex);
                }
            }
        }
    }
}
