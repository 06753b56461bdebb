/*
 * Builds a path in the given directory from a wanted file name. Invalid characters become
 * underscores, and the name part is cut so that name plus extension fits in 255 characters. If a
 * file already exists there, a counter suffix "(2)", "(3)" and so on is added before the
 * extension, and the name is shortened further to make room for it.
 */
using System;
using System.IO;
using System.Linq;
using ZetaLongPaths;

namespace Talteto.Helpers
{
    public sealed class FileNameHelper
    {
        private const int MAX_FILENAME_LENGTH = 255; // Typical maximum filename length on Windows

        // Generates a unique, safe file path by adjusting the file name as necessary
        public static string GetSafeFilePath(string directoryPath, string originalFileName)
        {
            ZlpDirectoryInfo directoryInfo = new ZlpDirectoryInfo(directoryPath);
            string extension = ZlpPathHelper.GetExtension(originalFileName);
            string fileName = ZlpPathHelper.GetFileNameWithoutExtension(originalFileName);

            // Remove invalid characters
            fileName = RemoveInvalidFileNameChars(fileName);

            // Calculate maximum allowed length for the filename part
            int maxFilenameLength = MAX_FILENAME_LENGTH - extension.Length;

            // Initial trim
            string trimmedFilename = TruncateToFit(fileName, maxFilenameLength);

            string newFileName = trimmedFilename + extension;
            string fullPath = ZlpPathHelper.Combine(directoryInfo.FullName, newFileName);

            int counter = 2;

            // If "song.mp3" exists, the next tries are "song(2).mp3", then "song(3).mp3", and so
            // on until a free name is found.
            while (ZlpIOHelper.FileExists(fullPath))
            {
                string suffix = $"({counter})";
                int availableLength = maxFilenameLength - suffix.Length;
                if (availableLength <= 0)
                {
                    throw new IOException("No valid and unique file name possible");
                }

                // The cut always starts again from the full cleaned name, so a longer suffix never
                // stacks on an earlier one.
                string baseFilename = TruncateToFit(fileName, availableLength);
                newFileName = baseFilename + suffix + extension;
                fullPath = ZlpPathHelper.Combine(directoryInfo.FullName, newFileName);

                counter++;
            }

            return fullPath;
        }

        private static string TruncateToFit(string input, int maxLength)
        {
            // A zero or negative limit gives an empty name instead of a Substring error.
            if (maxLength <= 0)
                return "";
            return input.Length <= maxLength ? input : input.Substring(0, maxLength);
        }

        private static string RemoveInvalidFileNameChars(string fileName)
        {
            var invalidChars = Path.GetInvalidFileNameChars();
            // Each invalid character becomes exactly one underscore, so the length stays the same.
            // The invalid set is the one Path reports for the current platform.
            return new string(fileName.Select(c => invalidChars.Contains(c) ? '_' : c).ToArray());
        }
    }
}
