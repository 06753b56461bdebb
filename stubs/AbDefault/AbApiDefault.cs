// Stand-in for the maker's AbDefault library (not served by any registry): the defaults of an update call.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using AbApi.Interfaces;
using AbApi.Models;
using AbCommons.Models;

namespace AbDefault
{
    public static class AbApiDefault
    {
        /// <summary>The request parameters every program sends: who it is, its languages and its install date.</summary>
        public static NameValueCollection DefaultRequestSettings(AppInformation appInformation, string languageName,
            Dictionary<string, string> languageVersions, DateTime installDate)
        {
            return new NameValueCollection
            {
                { "AppName", appInformation?.AppName },
                { "AppId", appInformation?.AppId },
                { "Version", appInformation?.Version },
                { "Affiliate", appInformation?.Affiliate },
                { "PromoTag", appInformation?.PromoTag },
                { "Language", languageName },
                { "Languages", string.Join(";", (languageVersions ?? new Dictionary<string, string>()).Select(l => l.Key + ":" + l.Value)) },
                { "InstallDate", installDate.ToString("o") },
                { "OS", Environment.OSVersion.VersionString }
            };
        }

        /// <summary>When the installed version was set up: the time the program file was written.</summary>
        public static DateTime RetrieveUpdateInstallDate()
        {
            var program = (Assembly.GetEntryAssembly() ?? typeof(AbApiDefault).Assembly).Location;
            return File.Exists(program) ? File.GetLastWriteTime(program) : DateTime.Now;
        }

        /// <summary>
        /// The handlers every program has before adding its own. The maker's own event types are not
        /// known here, so there are none: a program registers its handlers on top (TaltetoResponseExecution).
        /// </summary>
        public static Dictionary<ApiEventHandler, IAbApiEventHandler> GetDefaultAbApiEventHandlers()
        {
            return new Dictionary<ApiEventHandler, IAbApiEventHandler>();
        }
    }
}
