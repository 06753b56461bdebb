/*
 * One progress report: Value is measured from Start toward Maximum, and it carries the conversion
 * id and the song.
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
    }
}
