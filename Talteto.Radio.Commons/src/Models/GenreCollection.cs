/*
 * Holds a list of genres with a version, a language and a timestamp. The constructor sets
 * defaults: an empty list, the local time, version "1" and "de-de".
 */
using System;
using System.Collections.Generic;

namespace Talteto.Radio.Commons.Models
{
    public class GenreCollection
    {
        public string Version { get; set; }
        public string Language { get; set; }
        public DateTime Timestamp { get; set; }
        public List<Genre> Genres { get; set; }

        public GenreCollection()
        {
            Genres = new List<Genre>();
            Timestamp = DateTime.Now;
            Version = "1";
            Language = "de-de";
        }
    }
}
