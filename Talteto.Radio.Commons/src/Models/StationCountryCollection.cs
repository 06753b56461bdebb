/*
 * Holds the station countries for one language code. StationCountry is equal to another by
 * CountryCode alone.
 */
using System.Collections.Generic;

namespace Talteto.Radio.Commons.Models
{
    public class StationCountryCollection
    {
        public string LanguageCode { get; set; }
        public List<StationCountry> StationCountries { get; set; }

        public StationCountryCollection()
        {
            StationCountries = new List<StationCountry>();
        }
    }

    public class StationCountry
    {

        public string CountryCode { get; set; }
        public string CountryDisplayName { get; set; }

        public override string ToString()
        {
            // Returns null when no display name is set.
            return CountryDisplayName;
        }

        public override bool Equals(object obj)
        {
            var casted = obj as StationCountry;
            if (casted == null) return false;
            // The display name is ignored, so "DE"/"Germany" equals "DE"/"Deutschland", and two
            // countries with null codes are equal.
            return casted.CountryCode == CountryCode;
        }

        /// <summary>
        /// Blank codes hash to 0. "" and " " are unequal yet share that hash, which is allowed.
        /// </summary>
        public override int GetHashCode()
        {
            //As the station countrycode is a unique identifier, hashing it works sufficiently.
            return !string.IsNullOrWhiteSpace(CountryCode) ? CountryCode.GetHashCode() : 0;
        }
    }

}
