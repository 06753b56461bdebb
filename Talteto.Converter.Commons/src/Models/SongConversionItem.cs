/*
 * Pairs a conversion id with its song, set only in the constructor; BaseConverter passes it to its
 * started and finished events.
 */
using Talteto.Core.Commons.Models;
using System;

namespace Talteto.Converter.Commons.Models
{
    public class SongConversionItem
    {
        public Song Song { get; private set; }
        public Guid Id { get; private set; }

        public SongConversionItem(Guid id, Song song)
        {
            Id = id;
            Song = song;
        }
    }
}
