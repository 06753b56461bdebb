/*
 * Callback signature announcing that normalizing one conversion item is starting.
 */
using Talteto.Converter.Commons.Models;

namespace Talteto.Core.Normalization.Delegates
{
    public delegate void SongNormalizationStartedDelegate(SongConversionItem songConversionItem);
}
