/*
 * Carries the song for conversion; ToString shows the song, or "null" when none is set.
 */
using Talteto.Core.Commons.Models;

namespace Talteto.Core.Recording.Delegates
{
    public class ConvertSongArguments
    {
        public Song Song { get; set; }

        public override string ToString()
        {
            return Song?.ToString() ?? "null";
        }
    }
}
