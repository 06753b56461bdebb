/*
 * Callback signature receiving each progress update as one argument object.
 */
namespace Talteto.Core.Normalization.Delegates
{
    public delegate void SongNormalizationProgressDelegate(SongNormalizationProgressArgs args);
}
