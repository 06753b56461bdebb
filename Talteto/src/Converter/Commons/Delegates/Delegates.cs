/*
 * Callback signatures for song conversion. Start and finish carry the conversion item, progress
 * carries its arguments, and failure carries an id, the song and the exception.
 */
using System;
using Talteto.Converter.Commons.Models;
using Talteto.Core.Commons.Models;

namespace Talteto.Converter.Commons.Delegates
{
    public delegate void SongConversionStartedDelegate(SongConversionItem songConversionItem);
    public delegate void SongConversionProgressDelegate(SongConversionProgressArgs args);
    public delegate void SongConversionFinishedDelegate(SongConversionItem songConversionItem);
    public delegate void SongConversionFailedDelegate(Guid id, Song song, Exception ex);
}
