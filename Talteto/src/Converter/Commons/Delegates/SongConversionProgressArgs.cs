/*
 * Progress report for one conversion; BaseConverter fills Start 0, Maximum 100 and a percentage as
 * Value, printed like "Song [42 / 100]".
 */
using Talteto.Core.Commons.Models;
using System;

namespace Talteto.Converter.Commons.Delegates
{
    public class SongConversionProgressArgs
    {
        public long Start;
        public long Value;
        public long Maximum;
        public Guid Id;
        public Song Song;

        public override string ToString()
        {
            return $"{Song} [{Value} / {Maximum}]";
        }
    }
}
