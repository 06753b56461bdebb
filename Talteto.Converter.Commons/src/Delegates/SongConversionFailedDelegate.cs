/*
 * Handler signature for ISongConverter.OnSongConversionFailed: the id given to Convert, the song,
 * and the exception.
 */
using System;
using Talteto.Converter.Commons.Models;
using Talteto.Core.Commons.Models;

namespace Talteto.Converter.Commons.Delegates
{
    public delegate void SongConversionFailedDelegate(Guid id, Song song, Exception ex);
}
