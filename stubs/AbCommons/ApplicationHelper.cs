// Stand-in for the maker's AbCommons library (not served by any registry): program and data folders.
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using AbCommons.Models;

namespace AbCommons.Helper
{
    public static class ApplicationPathHelper
    {
        /// <summary>The folder of the running program.</summary>
        public static string GetApplicationPath()
        {
            var entry = Assembly.GetEntryAssembly() ?? typeof(ApplicationPathHelper).Assembly;
            return Path.GetDirectoryName(entry.Location);
        }

        /// <summary>&lt;local application data&gt;/&lt;CompanyName&gt;/&lt;AppName&gt;, created when missing.</summary>
        public static string GetApplicationLocalAppDataPath(AppInformation appInformation)
        {
            var root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            if (string.IsNullOrEmpty(root))
                root = Path.GetTempPath();
            var path = Path.Combine(root, appInformation?.CompanyName ?? "", appInformation?.AppName ?? "application");
            Directory.CreateDirectory(path);
            return path;
        }
    }

    public static class ApplicationHelper
    {
        public static string GetApplicationPath() => ApplicationPathHelper.GetApplicationPath();

        public static string GetApplicationLocalAppDataPath(AppInformation appInformation) =>
            ApplicationPathHelper.GetApplicationLocalAppDataPath(appInformation);

        /// <summary>Copies each string setting's value into the AppInformation property of the same name.</summary>
        public static AppInformation CreateAppInformation(SettingsPropertyCollection settings)
        {
            var result = new AppInformation();
            foreach (SettingsProperty property in settings)
            {
                var target = typeof(AppInformation).GetProperty(property.Name);
                if (target != null && target.PropertyType == typeof(string) && property.PropertyType == typeof(string))
                    target.SetValue(result, property.DefaultValue as string);
            }
            return result;
        }
    }
}
