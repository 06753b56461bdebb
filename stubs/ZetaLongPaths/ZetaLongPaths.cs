// Stand-in for ZetaLongPaths (long-path file helpers for Windows; not served by any registry):
// the helpers the program calls, doing their work through System.IO.
using System.IO;

namespace ZetaLongPaths
{
    /// <summary>
    /// Every helper here only forwards to System.IO, so paths get the limits and exceptions of
    /// System.IO on the running platform rather than the library's own long-path handling.
    /// </summary>
    public static class ZlpIOHelper
    {
        public static bool FileExists(string filePath) => File.Exists(filePath);

        public static bool DirectoryExists(string folderPath) => Directory.Exists(folderPath);

        public static void CreateDirectory(string folderPath) => Directory.CreateDirectory(folderPath);

        public static void DeleteFile(string filePath) => File.Delete(filePath);

        public static void MoveFile(string sourceFilePath, string destinationFilePath) => File.Move(sourceFilePath, destinationFilePath);

        public static byte[] ReadAllBytes(string filePath) => File.ReadAllBytes(filePath);
    }

    public static class ZlpPathHelper
    {
        public static string Combine(params string[] paths) => Path.Combine(paths);

        public static string ChangeExtension(string filePath, string extension) => Path.ChangeExtension(filePath, extension);

        public static string GetExtension(string filePath) => Path.GetExtension(filePath);

        public static string GetFileNameFromFilePath(string filePath) => Path.GetFileName(filePath);

        public static string GetFileNameWithoutExtension(string filePath) => Path.GetFileNameWithoutExtension(filePath);

        public static string GetDirectoryPathNameFromFilePath(string filePath) => Path.GetDirectoryName(filePath);

        public static string GetTempDirectoryPath() => Path.GetTempPath();
    }

    public class ZlpDirectoryInfo
    {
        public ZlpDirectoryInfo(string path)
        {
            FullName = Path.GetFullPath(path);
        }

        public string FullName { get; }
    }
}
