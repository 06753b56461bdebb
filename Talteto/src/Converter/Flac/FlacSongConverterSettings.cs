/*
 * XML-serialized settings for the FLAC converter, holding only the chosen compression level.
 */
using Talteto.Converter.Commons.Models;

namespace Talteto.Converter.Flac
{
    public class FlacSongConverterSettings
    {
        #region properties

        public SongConversionQuality SongConversionQuality { get; set; }

        #endregion
    }
}
