/*
 * Contract for a disposable song store. It is opened with a source, a directory, a storage engine
 * version, a reset flag, the song converters and a log, and closed through Close. Songs can be
 * read all at once or by offset and count, add, delete and update change single entries, and
 * update start, progress and end events describe a bulk update.
 */
using System;
using System.Collections.Generic;
using Talteto.Converter.Commons.Interfaces;
using Talteto.Core.Commons.Models;
using Talteto.Core.Library.Library.Delegates;
using AbLog.Commons.Interfaces;

namespace Talteto.Core.Library.Interfaces
{
    public interface ISongRepository : IDisposable
    {
        string Source { get; }
        event Action<List<Song>> OnSongsReceived;
        event Action OnDataSourceUpdated;
        event UpdateStartDelegate OnUpdateStart;
        event UpdateProgressDelegate OnUpdateProgress;
        event UpdateEndDelegate OnUpdateEnd;
        void Open(string source, string directory, double currentStorageEngineVersion, bool resetStorage, List<ISongConverter> songConverters, IAbLog log);
        void Close();
        string GetPlayablePath(Song song);
        List<Song> GetAllAvailableSongs();
        /// <summary>
        /// Returns nothing, unlike GetAllAvailableSongs. OnSongsReceived is the event in this
        /// interface that carries a list of songs.
        /// </summary>
        void GetAllAvailableSongsAsync();
        List<Song> GetAllAvailableSongsInRange(int offset, int count);
        void GetAllAvailableSongsInRangeAsync(int offset, int count);
        void Add(Song song);
        void Delete(Song song);
        void Update(Song song);
        void Update(string source);
        void ClearCache();
    }
}
