// Stand-in for the maker's AbApi library (not served by any registry): the call to the maker's update server.
//
// That server cannot be had, so Call() sends nothing. Instead it reads the reply from a local JSON file,
// named by AbApiCall.ReplyFilePath or else by the environment variable TALTETO_ABAPI_REPLY, and hands its
// events to the registered handlers. No file (or no name), no event. The file:
//
//   { "events": [
//       { "event": "DownloadUpdate",         "appName": "Talteto", "data": { "url": "https://host/setup_2.exe", "version": "2.0" } },
//       { "event": "DownloadUpdateManually",                      "data": { "url": "https://host/download" } } ] }
//
// "event" is an ApiEventHandler name (case-insensitive); "appName" defaults to the request's AppName
// parameter; "data" is handed to the handler as it is (AbApiEventData.Data). Unknown events are skipped.
using System;
using System.Collections.Generic;
using System.IO;
using AbApi.Helper;
using AbApi.Models.DataTransferObjects;
using AbLog.Commons.Interfaces;
using Newtonsoft.Json.Linq;

namespace AbApi.Models
{
    public class AbApiCall
    {
        public const string ReplyFileVariable = "TALTETO_ABAPI_REPLY";

        private readonly IAbLog _log;
        private readonly bool _throwOnError;

        /// <param name="log">Where the call reports what it did.</param>
        /// <param name="throwOnError">True: an unreadable reply throws; false: it is logged and ignored.</param>
        public AbApiCall(IAbLog log, bool throwOnError)
        {
            _log = log;
            _throwOnError = throwOnError;
        }

        /// <summary>The reply file; when empty, the environment variable TALTETO_ABAPI_REPLY names it.</summary>
        public static string ReplyFilePath { get; set; }

        public AbApiRequestSettings Settings { get; set; }

        public AbApiResponseExecution ResponseExecution { get; set; }

        public void Call()
        {
            var path = string.IsNullOrWhiteSpace(ReplyFilePath) ? Environment.GetEnvironmentVariable(ReplyFileVariable) : ReplyFilePath;
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                _log?.Debug("AbApi: no reply file, no events.");
                return;
            }

            List<KeyValuePair<ApiEventHandler, AbApiEventData>> events;
            try
            {
                events = ReadEvents(path);
            }
            catch (Exception ex)
            {
                _log?.Error("AbApi: reply file " + path + " could not be read.", ex);
                if (_throwOnError)
                    throw;
                return;
            }

            _log?.Info("AbApi: " + events.Count + " event(s) from " + path + ".");
            ResponseExecution?.Execute(events, _log);
        }

        private List<KeyValuePair<ApiEventHandler, AbApiEventData>> ReadEvents(string path)
        {
            var reply = JObject.Parse(File.ReadAllText(path));
            var result = new List<KeyValuePair<ApiEventHandler, AbApiEventData>>();
            if (!(reply["events"] is JArray items))
                return result;
            foreach (var item in items)
            {
                var name = (string)item["event"];
                if (!Enum.TryParse(name, true, out ApiEventHandler eventType) || !Enum.IsDefined(typeof(ApiEventHandler), eventType))
                {
                    _log?.Warn("AbApi: unknown event \"" + name + "\" skipped.");
                    continue;
                }
                result.Add(new KeyValuePair<ApiEventHandler, AbApiEventData>(eventType, new AbApiEventData
                {
                    AppName = (string)item["appName"] ?? Settings?.Parameters?["AppName"],
                    Data = item["data"] as JObject ?? new JObject()
                }));
            }
            return result;
        }
    }
}
