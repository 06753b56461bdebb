/*
 * Defines a song store that a caller opens with a storage location, a music folder, an engine
 * version, converters and a logger, then queries for songs and closes. Update progress is reported
 * through the start, progress and end events.
 */
using AbLog.Commons.Interfaces;
using Talteto.Converter.Commons.Interfaces;
using Talteto.Core.Commons.Models;
using Talteto.Core.Library.Library.Delegates;
using System;
using System.Collections.Generic;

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

        /// <summary>
        /// The storage location comes first and the music folder second; LibraryManager passes its
        /// data folder and its library directory in that order.
        /// </summary>
        void Open(string source, string directory, double currentStorageEngineVersion, bool resetStorage, List<ISongConverter> songConverters, IAbLog logger);

        void Close();

        string GetPlayablePath(Song song);

        List<Song> GetAllAvailableSongs();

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
