/*
 * Handler signature for ISongConverter.OnSongConversionStarted, passing the conversion's
 * SongConversionItem.
 */
using System;
using Talteto.Converter.Commons.Models;

namespace Talteto.Converter.Commons.Delegates
{
    public delegate void SongConversionStartedDelegate(SongConversionItem songConversionItem);
}
