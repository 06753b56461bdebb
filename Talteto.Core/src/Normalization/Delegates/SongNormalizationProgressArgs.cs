/*
 * Mutable data carrier for progress callbacks, with public fields for a start, current value and
 * maximum counter, plus the identifier and song being normalized.
 */
using Talteto.Core.Commons.Models;

namespace Talteto.Core.Normalization.Delegates
{
    public class SongNormalizationProgressArgs
    {
        public long Start;
        public long Value;
        public long Maximum;
        public System.Guid Id;
        public Song Song;
    }
}
