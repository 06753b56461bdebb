/*
 * Holds the persisted FLAC quality, serialized as XML by the converter.
 */
using Talteto.Converter.Commons.Models;

namespace Talteto.Converter.Flac
{
    public class FlacSongConverterSettings
    {
        public SongConversionQuality SongConversionQuality { get; set; }
    }
}
