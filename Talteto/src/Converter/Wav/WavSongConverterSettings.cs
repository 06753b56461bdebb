/*
 * XML-serialized settings for the WAV converter, holding only the chosen PCM format.
 */
using Talteto.Converter.Commons.Models;

namespace Talteto.Converter.Wav
{
    public class WavSongConverterSettings
    {
        #region properties

        public SongConversionQuality SongConversionQuality { get; set; }

        #endregion
    }
}
