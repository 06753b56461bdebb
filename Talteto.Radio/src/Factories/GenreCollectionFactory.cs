using System;
using System.Globalization;
using System.Threading.Tasks;
using AbApi.Model.Api;
using AbCommons.Helper;
using AbCommons.Models;
using Newtonsoft.Json;
using Talteto.Core.Commons.IO;
using Talteto.Radio.Commons.Models;

namespace Talteto.Radio.Factories
{
    /// <summary>
    /// Static helpers that load the genre list, reading a four day disk cache first and falling
    /// back to a web request.
    /// </summary>
    public static class GenreCollectionFactory
    {
        /// <summary>
        /// Cache id shared by every method here, so GetGenres, GetGenresLocally and ForceRefresh
        /// all read and clear the same cached entry.
        /// </summary>
        private static readonly string _cacheIdConst = "BF9EC893AEA1445CA0F49AC93BC9B770";
        /// <summary>
        /// Retrieves all genres from the api. This will first look in the cache before making a request. 
        /// </summary>
        /// <param name="appInformation"></param>
        /// <param name="cultureInfo"></param>
        /// <param name="cacheFolder">The data will be cached for 4 days locally</param>
        /// <returns></returns>
        public static async Task<GenreCollection> GetGenres(AppInformation appInformation, CultureInfo cultureInfo, string cacheFolder)
        {
            var jsonResult = string.Empty;
            // The cache lifetime here must match the one in the other two methods, or they will
            // disagree on whether the entry is still valid.
            var cache = new FlatFileCache(cacheFolder, _cacheIdConst, TimeSpan.FromDays(4));
            if (cache.CacheState == CacheState.Available)
                jsonResult = cache.ReadAsString();

            // A cache that is expired, missing, empty or whitespace leaves jsonResult empty, so
            // the request is made.
            if (string.IsNullOrWhiteSpace(jsonResult))
            {
                var parameters = new System.Collections.Generic.Dictionary<string, string>
                {
                    { "method", "callProductAPIFunction" },
                    { "apimethod", "getGenreList" }
                };

                AbApi.Model.Api.AbApi.AddStandartParamter(ref parameters, appInformation, cultureInfo);

                try
                {
                    // Times out after 15000 ms. Any failure in the request returns null instead of
                    // throwing, so callers must check for null.
                    jsonResult = await InternetHelper.GetRequest("https://api.vendor.example/index.php", parameters, 15000);

                    // A failed request gives null and nothing is written to the cache.
                    if (jsonResult == null)
                        return null;

                    try
                    {
                        cache.Write(jsonResult);
                    }
                    catch (Exception)
                    {
                        //special case, if the cache failed for some reason we are able to move on
                        //and try to read the cache and use it. This happens rarely
                        try
                        {
                            // Only when writing fails, an expired copy on disk is used in place of
                            // the fresh response, provided it is not empty.
                            if (cache.CacheState == CacheState.Expired)
                            {
                                var readJsonResult = cache.ReadAsString();

                                if (!string.IsNullOrWhiteSpace(readJsonResult))
                                    jsonResult = readJsonResult;
                            }
                        }
                        catch (Exception)
                        {
                            //the cache has read issues as well
                        }
                    }
                }
                catch (Exception)
                {
                    //no connection possible
                    return null;
                }
            }

            // This is reached with the cached text or the fresh response. If that text is not
            // valid JSON for a GenreCollection, the exception goes to the caller.
            return JsonConvert.DeserializeObject<GenreCollection>(jsonResult);
        }


        /// <summary>
        /// Same flow as GetGenres, but it fetches from a local test server without the standard
        /// parameters. It shares the cache entry with GetGenres, so whichever runs first fills the
        /// cache for both.
        /// </summary>
        public static async Task<GenreCollection> GetGenresLocally(AppInformation appInformation, CultureInfo cultureInfo, string cacheFolder)
        {
            var jsonResult = string.Empty;
            var cache = new FlatFileCache(cacheFolder, _cacheIdConst, TimeSpan.FromDays(4));
            if (cache.CacheState == CacheState.Available)
                jsonResult = cache.ReadAsString();

            if (string.IsNullOrWhiteSpace(jsonResult))
            {
                try
                {
                    jsonResult = await InternetHelper.GetRequest("http://127.0.0.1:10022/genre_list.json", null, 15000);

                    // A failed request gives null and nothing is written to the cache.
                    if (jsonResult == null)
                        return null;

                    try
                    {
                        cache.Write(jsonResult);
                    }
                    catch (Exception)
                    {
                        //special case, if the cache failed for some reason we are able to move on
                        //and try to read the cache and use it. This happens rarely
                        try
                        {
                            if (cache.CacheState == CacheState.Expired)
                            {
                                var readJsonResult = cache.ReadAsString();

                                if (!string.IsNullOrWhiteSpace(readJsonResult))
                                    jsonResult = readJsonResult;
                            }
                        }
                        catch (Exception)
                        {
                            //the cache has read issues as well
                        }
                    }
                }
                catch (Exception)
                {
                    //no connection possible
                    return null;
                }
            }

            return JsonConvert.DeserializeObject<GenreCollection>(jsonResult);
        }

        
        /// <summary>
        /// Invalidates the cached genre list so the next GetGenres or GetGenresLocally call fetches
        /// it again.
        /// </summary>
        public static void ForceRefresh(string cacheFolder)
        {
            var cache = new FlatFileCache(cacheFolder, _cacheIdConst, TimeSpan.FromDays(4));
            cache.Invalidate();
        }
    }
}
