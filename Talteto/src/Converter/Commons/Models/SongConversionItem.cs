/*
 * Immutable pair of a conversion id and its song, passed by BaseConverter.Convert to the started
 * and finished events.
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

        public override string ToString()
        {
            return $"{Song} ({Id})";
        }
    }
}
