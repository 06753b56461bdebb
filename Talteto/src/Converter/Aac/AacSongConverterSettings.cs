/*
 * Holds the chosen quality that AacSongConverter writes to and reads from XML.
 */
using Talteto.Converter.Commons.Interfaces;
using Talteto.Converter.Commons.Models;

namespace Talteto.Converter.Aac
{
    public class AacSongConverterSettings
    {
        public SongConversionQuality SongConversionQuality { get; set; }
    }
}
