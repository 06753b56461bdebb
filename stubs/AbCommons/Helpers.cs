// Stand-in for the maker's AbCommons library (not served by any registry): XML files, links, design mode.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;

namespace AbCommons.Helper
{
    public static class SerializationHelper
    {
        public static void XmlSerializeToFile<T>(T value, string path)
        {
            var folder = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(folder);
            using (var stream = File.Create(path))
                new XmlSerializer(typeof(T)).Serialize(stream, value);
        }

        public static T XmlDeserializeFromFile<T>(string path)
        {
            using (var stream = File.OpenRead(path))
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }

        public static string XmlSerializeToString<T>(T value)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, value);
                return writer.ToString();
            }
        }

        public static T XmlDeserializeFromString<T>(string xml)
        {
            using (var reader = new StringReader(xml))
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }
    }

    public static class InternetHelper
    {
        /// <summary>Opens an absolute URL with the system's handler (default browser); false when it could not.</summary>
        public static bool OpenUrl(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
                return false;
            try
            {
                Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public static class DebugHelper
    {
        private static readonly string[] DesignerHosts = { "XDesProc", "devenv", "WpfSurface", "Blend" };

        /// <summary>True inside a visual designer (Visual Studio / Blend host processes).</summary>
        public static bool IsDesignTime()
        {
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
                return true;
            var name = Process.GetCurrentProcess().ProcessName;
            return Array.Exists(DesignerHosts, host => name.Equals(host, StringComparison.OrdinalIgnoreCase));
        }
    }
}
