/*
 * Callback signature reporting that normalizing a song failed, with its identifier and the
 * exception.
 */
using Talteto.Core.Commons.Models;
using System;

namespace Talteto.Core.Normalization.Delegates
{
    public delegate void SongNormalizationFailedDelegate(Guid id, Song song, Exception ex);
}
