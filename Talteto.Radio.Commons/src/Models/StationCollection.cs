/*
 * Holds stations with a version, a local timestamp and a country, which starts as an empty string.
 * GetTitle finds a station by Id and returns its current title.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talteto.Radio.Commons.Models
{
    public class StationCollection
    {
        public string Version { get; set; }
        public DateTime Timestamp { get; set; }
        public string Country { get; set; }
        public List<Station> Stations { get; set; }

        public StationCollection()
        {
            Stations = new List<Station>();
            Version = "1";
            Timestamp = DateTime.Now;
            Country = "";
        }

        public string GetTitle(Guid id)
        {
            // A null or empty list gives an empty string rather than an exception.
            if (Stations == null) return string.Empty;
            if (Stations.Count <= 0) return string.Empty;
            // If Ids repeat, the first station in list order wins.
            var station = Stations.Where(p => p.Id == id).FirstOrDefault();
            if (station == null) return string.Empty;
            var title = station.CurrentTitle;
            // A missing station or a blank title both give string.Empty, so callers never get
            // null.
            return !string.IsNullOrWhiteSpace(title) ? title : string.Empty;
        }
    }
}
