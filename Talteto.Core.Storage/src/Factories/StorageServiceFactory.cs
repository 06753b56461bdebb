/*
 * Keeps one storage service per path in a static dictionary, so every caller asking for the same
 * path shares one SQLite-backed instance until the path is reset, which disposes that instance and
 * drops it from the cache.
 */
using Talteto.Core.Commons.Settings;
using Talteto.Core.Storage.Interfaces;
using Talteto.Core.Storage.Services;
using System.Collections.Generic;

namespace Talteto.Core.Storage.Factories
{
    public static class StorageServiceFactory
    {
        #region Private Members

        private static Dictionary<string, IStorageService> StorageServices = new Dictionary<string, IStorageService>();

        #endregion

        #region Public Methods
        /// <summary>
        /// The version and reset arguments only matter on the first call for a path; later calls
        /// return the cached instance as it is.
        /// </summary>
        public static IStorageService GetStorageServiceInstance(string path, double currentStorageEngineVersion, bool resetStorage)
        {
            if (!StorageServices.ContainsKey(path))
            {
                StorageServices.Add(path, new SQLiteStorageService(path, currentStorageEngineVersion, resetStorage));
            }
            return StorageServices[path];
        }

        public static void ResetStorageServiceInstance(string path)
        {
            if (StorageServices.ContainsKey(path))
            {
                StorageServices[path].Dispose();
                StorageServices.Remove(path);
            }
        }
        #endregion
    }
}
