/*
 * Keeps one SQLite storage service per path in a static dictionary. A service is created on first
 * request, and a reset disposes it and removes it.
 */
using Talteto.Core.Storage.Interfaces;
using Talteto.Core.Storage.Services;
using System.Collections.Generic;

namespace Talteto.Core.Storage.Factories
{
    public static class StorageServiceFactory
    {
        static readonly Dictionary<string, IStorageService> _storageServices = new Dictionary<string, IStorageService>();

        public static IStorageService GetStorageServiceInstance(string path, double currentStorageEngineVersion, bool resetStorage)
        {
            // Later calls with the same path return the cached instance and ignore their version
            // and reset arguments. Keys compare ordinally, so two spellings of one path get
            // separate services.
            if (!_storageServices.ContainsKey(path))
                _storageServices.Add(path, new SQLiteStorageService(path, currentStorageEngineVersion,resetStorage));

            return _storageServices[path];
        }
        public static void ResetStorageServiceInstance(string path)
        {
            if (_storageServices.ContainsKey(path))
            {
                _storageServices[path].Dispose();
                _storageServices.Remove(path);
            }
        }
    }
}
