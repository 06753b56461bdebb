/*
 * Handler signature for ISongConverter.OnSongConversionProgress, which plugins raise when
 * CanReportProgress applies.
 */
using System;

namespace Talteto.Converter.Commons.Delegates
{
    public delegate void SongConversionProgressDelegate(SongConversionProgressArgs args);
}
