/*
 * Reports a finished normalization and carries the song conversion item.
 */
using Talteto.Converter.Commons.Models;

namespace Talteto.Core.Normalization.Delegates
{
    public delegate void SongNormalizationFinishedDelegate(SongConversionItem songConversionItem);
}
