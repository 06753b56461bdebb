/*
 * XML-serialized settings for the MP3 converter, holding only the chosen bitrate entry.
 */
using Talteto.Converter.Commons.Models;

namespace Talteto.Converter.Mp3
{
#pragma warning disable

    public class Mp3SongConverterSettings
    {
        #region properties

        public SongConversionQuality SongConversionQuality { get; set; }

        #endregion
    }

#pragma warning restore
}
