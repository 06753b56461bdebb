/*
 * Fetches the station country list and the station list as JSON over HTTP GET and deserializes
 * them with Newtonsoft.Json, from either the remote product API or a loopback address. Each method
 * builds its own request, shares no state with the others and can be called in any order. Request,
 * network and parse errors are swallowed, so every method returns an empty collection instead of
 * null or an exception.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using AbApi.Model.Api;
using AbCommons.Helper;
using AbCommons.Models;
using Newtonsoft.Json;
using Talteto.Core.Storage.Interfaces;
using Talteto.Radio.Commons.Models;

namespace Talteto.Radio.Factories
{
    public static class StationCollectionFactory
    {
        /// <summary>
        /// Retrieves all available station countries
        /// </summary>
        /// <param name="appInformation"></param>
        /// <param name="cultureInfo"></param>
        /// <returns></returns>
        public static async Task<StationCountryCollection> GetStationCountries(AppInformation appInformation, CultureInfo cultureInfo)
        {
            // Stays null if the request or deserialization throws, and the fallback below turns
            // that into an empty collection.
            StationCountryCollection stationCountryCollection = null;
            var parameters = new System.Collections.Generic.Dictionary<string, string>
            {
                { "method", "callProductAPIFunction" },
                { "apimethod", "getStationCountries" }
            };

            // Adds the standard parameters to the same dictionary by reference, so it must run
            // after the two method keys are set and before the request is sent.
            AbApi.Model.Api.AbApi.AddStandartParamter(ref parameters, appInformation, cultureInfo);
            try
            {
                var result = await InternetHelper.GetRequest("https://api.vendor.example/index.php", parameters, 15000);
                // A null response makes DeserializeObject throw, which lands in the catch; an
                // empty or "null" JSON body yields null instead; both end as an empty collection.
                stationCountryCollection = JsonConvert.DeserializeObject<StationCountryCollection>(result);

            }
            catch (Exception)
            {
            }

            // Guarantees a non-null result, so callers cannot tell a failed request from a server
            // that returned no countries.
            if (stationCountryCollection == null) stationCountryCollection = new StationCountryCollection();
            
            return stationCountryCollection;
        }

        /// <summary>
        /// Retrieves all available stations.
        /// </summary>
        /// <param name="appInformation"></param>
        /// <param name="cultureInfo"></param>
        /// <param name="storageService"></param>
        /// <returns></returns>
        public static async Task<StationCollection> GetStations(AppInformation appInformation, CultureInfo cultureInfo, IStorageService storageService)
        {
            StationCollection stationCollection = null;
            var parameters = new System.Collections.Generic.Dictionary<string, string>
            {
                { "method", "callProductAPIFunction" },
                { "apimethod", "getStationList" }
            };

            // Same request shape as GetStationCountries; only the apimethod value differs.
            AbApi.Model.Api.AbApi.AddStandartParamter(ref parameters, appInformation, cultureInfo);
            try
            {
                var result = await InternetHelper.GetRequest("https://api.vendor.example/index.php", parameters, 15000);
                stationCollection = JsonConvert.DeserializeObject<StationCollection>(result);

            }
            catch (Exception)
            {
            }

            if (stationCollection == null) stationCollection = new StationCollection();
            
            return stationCollection;
        }

        public static async Task<StationCollection> GetStationsLocally(AppInformation appInformation, CultureInfo cultureInfo, IStorageService storageService)
        {
            StationCollection stationCollection = null;
            try
            {
                // Reads a prepared JSON file from a loopback server, passing no query parameters
                // and none of the standard ones.
                var result = await InternetHelper.GetRequest("http://127.0.0.1:10022/station_list_current.json", null, 15000);
                stationCollection = JsonConvert.DeserializeObject<StationCollection>(result);

            }
            catch (Exception)
            {
            }
            if (stationCollection == null) stationCollection = new StationCollection();
            
            return stationCollection;
        }
    }
}
