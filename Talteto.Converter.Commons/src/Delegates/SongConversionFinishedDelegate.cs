/*
 * Handler signature for ISongConverter.OnSongConversionFinished, passing the conversion's
 * SongConversionItem.
 */
using System;
using Talteto.Converter.Commons.Models;

namespace Talteto.Converter.Commons.Delegates
{
    public delegate void SongConversionFinishedDelegate(SongConversionItem songConversionItem);
}
