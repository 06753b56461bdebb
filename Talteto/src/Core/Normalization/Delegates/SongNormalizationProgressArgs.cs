/*
 * Carries one song's progress as start, current value and maximum, together with an Id and the
 * Song itself. ToString formats it for display; for example, a song shown as "Intro - Artist" at
 * 30 of 100 gives "Intro - Artist [30 / 100]". A null Song prints as an empty string before the
 * brackets.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Policy;
using Talteto.Core.Commons.Models;

namespace Talteto.Core.Normalization.Delegates
{
    public class SongNormalizationProgressArgs
    {
        public long Start;
        public long Value;
        public long Maximum;
        public Guid Id;
        public Song Song;

        public override string ToString()
        {
            return $"{this.Song} [{this.Value} / {this.Maximum}]";
        }
    }
}
