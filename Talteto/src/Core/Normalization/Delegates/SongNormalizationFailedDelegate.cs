/*
 * Reports a failed normalization with an id, the song and the exception.
 */
using System;
using Talteto.Converter.Commons.Models;
using Talteto.Core.Commons.Models;

namespace Talteto.Core.Normalization.Delegates
{
    public delegate void SongNormalizationFailedDelegate(Guid id, Song song, Exception ex);
}
