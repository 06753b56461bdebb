/*
 * Reports normalization progress through a progress arguments object.
 */
using Talteto.Converter.Commons.Models;

namespace Talteto.Core.Normalization.Delegates
{
    public delegate void SongNormalizationProgressDelegate(SongNormalizationProgressArgs args);
}
