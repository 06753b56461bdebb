/*
 * Reports that a normalization started and carries the song conversion item.
 */
using Talteto.Converter.Commons.Models;

namespace Talteto.Core.Normalization.Delegates
{
    public delegate void SongNormalizationStartedDelegate(SongConversionItem songConversionItem);
}
