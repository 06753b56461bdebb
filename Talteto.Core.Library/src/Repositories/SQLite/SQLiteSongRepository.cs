/*
 * Implements ISongRepository. GetAllAvailableSongs, GetAllAvailableSongsInRange and
 * GetPlayablePath throw NotImplementedException, and every other method returns without acting.
 */
using AbLog.Commons.Interfaces;
using Talteto.Converter.Commons.Interfaces;
using Talteto.Core.Commons.Models;
using Talteto.Core.Library.Interfaces;
using Talteto.Core.Library.Library.Delegates;
using System;
using System.Collections.Generic;

namespace Talteto.Core.Library.Repositories.SQLite
{
    public class SQLiteSongRepository : ISongRepository
    {
        private string _source;

        public string Source => _source;

        /// <summary>
        /// These events have no initial handlers and are not raised anywhere in this class.
        /// </summary>
        public event Action<List<Song>> OnSongsReceived;
        public event Action OnDataSourceUpdated;

        public event UpdateStartDelegate OnUpdateStart;

        public event UpdateProgressDelegate OnUpdateProgress;

        public event UpdateEndDelegate OnUpdateEnd;

        public void Add(Song song)
        {
        }

        public void ClearCache()
        {
        }

        public void Close()
        {
        }

        public void Delete(Song song)
        {
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// LibraryManager calls this from its collection task. With this repository it therefore
        /// catches the exception, logs it and posts an empty list to OnSongsLoaded.
        /// </summary>
        public List<Song> GetAllAvailableSongs()
        {
            throw new NotImplementedException();
        }

        public void GetAllAvailableSongsAsync()
        {
        }

        public List<Song> GetAllAvailableSongsInRange(int offset, int count)
        {
            throw new NotImplementedException();
        }

        public void GetAllAvailableSongsInRangeAsync(int offset, int count)
        {
        }

        public string GetPlayablePath(Song song)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Accepts any arguments and stores none of them, so Source keeps its unassigned value and
        /// nothing changes for later calls.
        /// </summary>
        public void Open(string source, string directory, double currentStorageEngineVersion, bool resetStorage, List<ISongConverter> songConverters, IAbLog logger)
        {
        }

        public void Update(string source)
        {
        }

        public void Update(Song song)
        {
        }
    }
}
