/*
 * Deletes cached files from a folder, using one search pattern per extension argument, and skips
 * files that stay locked. For each file it polls the lock holders and deletes it only once nothing
 * holds it. Errors are logged per file, so one failure does not stop the rest.
 */
using System;
using System.Linq;
using System.Threading;
using AbLog.Commons.Interfaces;
using Talteto.Core.Commons.IO.Helpers;
using ZetaLongPaths;

namespace Talteto.Services
{
    public class CacheCleaningService

    {
        private IAbLog _log;

        public CacheCleaningService(IAbLog log)
        {
            if (log == null) throw new ArgumentNullException(nameof(log));
            _log = log;
        }

        public void CleanCache(string cacheFolder, params string[] extensions)
        {
            _log?.Info("Cache cleaning started. ");
            var files = extensions
                .SelectMany(i => FileHelper.GetFiles(cacheFolder, i, _log))
                .ToArray();

            foreach (var file in files)
            {
                try
                {
                    int currentTry = 0;
                    bool isFileLocked = false;
                    
                    try
                    {
                        // Polls every 250 ms. If the file is still locked after the eleventh wait,
                        // about 2.75 seconds, currentTry exceeds 10, the loop ends and the file is
                        // left in place.
                        while (FileHelper.WhoIsLocking(file).Any() && !isFileLocked)
                        {
                            currentTry++;
                            Thread.Sleep(250);
                            if (currentTry > 10)
                            {
                                isFileLocked = true;
                            }
                        }

                        if (!isFileLocked) ZlpIOHelper.DeleteFile(file);
                    }
                    catch (Exception ex)
                    {
                        _log?.Error($"Error while getting all songs.", ex);
                    }
                }
                catch (Exception ex)
                {
                    _log?.Error($"Error while getting all songs.", ex);
                }
            }
            _log?.Info("Cache cleaning stopped. ");
        }
    }
}
