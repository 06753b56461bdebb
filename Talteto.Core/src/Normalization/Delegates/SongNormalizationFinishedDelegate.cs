/*
 * Callback signature announcing that normalizing one conversion item has finished.
 */
using Talteto.Converter.Commons.Models;

namespace Talteto.Core.Normalization.Delegates
{
    public delegate void SongNormalizationFinishedDelegate(SongConversionItem songConversionItem);
}
