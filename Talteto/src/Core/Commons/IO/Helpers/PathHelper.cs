using System;
using System.IO;
using System.Linq;

namespace Talteto.Core.Commons.IO.Helpers
{
    public static class PathHelper
    {
        /// <summary>
        /// The extension of Talteto's temporary files (recordings, covers); the cache cleaning
        /// deletes "*.rectmp" at start.
        /// </summary>
        public const string TemporaryFileExtension = ".rectmp";

        /// <summary>
        /// Characters Windows refuses in a file name, whatever the platform the program runs on.
        /// </summary>
        private static readonly char[] _invalidFileNameChars = "<>:\"/\\|?*"
            .Concat(Enumerable.Range(0, 32).Select(c => (char)c))
            .Concat(Path.GetInvalidFileNameChars())
            .Distinct()
            .ToArray();

        /// <summary>
        /// A new, unique file name without folder, e.g. "3f2504e04f8941d39a0c0305e82c3301.rectmp".
        /// </summary>
        public static string GetTaltetoRandomFileName()
        {
            return Guid.NewGuid().ToString("N") + TemporaryFileExtension;
        }

        /// <summary>
        /// Makes a tag text usable as a file or folder name: characters a file name cannot hold are
        /// dropped, then surrounding blanks and trailing dots (which Windows strips) are trimmed,
        /// so "AC/DC: Live?" gives "ACDC Live". Null stays null.
        /// </summary>
        public static string BeautifyForPathUsage(string text)
        {
            if (text == null) return null;

            var kept = new string(text.Where(c => !_invalidFileNameChars.Contains(c)).ToArray());
            return kept.Trim().TrimEnd('.', ' ');
        }
    }
}
