/*
 * Queries a geocoding web service for municipalities by postal code, and for land parcels by
 * municipality, department and section codes. Each call builds a query string of escaped key-value
 * pairs, fetches it with HttpClient, deserializes the JSON with Newtonsoft and wraps each feature
 * in a model object. The base URL comes from the app settings with a built-in default. Network and
 * parse exceptions are not caught here, so they reach the awaiting caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace RentaRa.Mode2d.GeoLocation
{
    public class AddressLookUp
    {
        /// <summary>
        /// Read on every access. The ?? replaces only a null setting, so an empty one passes
        /// through to the check in PrepareGeoApiUrl.
        /// </summary>
        private string geoAddressSearchUrl => RentaRa.Managers.AppSettingsLoader.GetAppSetting("Geo.SearchUrl") ?? @"https://data.geopf.fr/geocodage";

        /// <summary>
        /// Searches municipalities for the postal code, returning at most 20. An empty response
        /// shows an alert and yields an empty list. A response with no features also shows an alert
        /// and then returns the empty list built from those features.
        /// </summary>
        public async Task<List<AddressModel>> GetTownListFromPostalCodeAsync(string postalCode)
        {
            var client = new HttpClient();

            var stopwatch = Stopwatch.StartNew();
            Debug.Log($@"Looking for Town from postal code: {postalCode}");
            var queryParameters = new Dictionary<string, string>
            {
                { "q", postalCode },
                { "type", "municipality" },
                { "limit", "20" }
            };

            var webPortalUserQueryUrl = PrepareGeoApiUrl("search", queryParameters);

            var streamTask = await client.GetStringAsync(webPortalUserQueryUrl);
            if (string.IsNullOrEmpty(streamTask))
            {
                Debug.Log($"Geo Portal Server return an empty answer");
                ToastNotification.Show("Geo Portal Server return an empty answer", 3f, "alert");
                return new List<AddressModel>();
            }
            
            Debug.Log("Town List: " + streamTask.Replace("\r\n", ""));
            var addressRoot = JsonConvert.DeserializeObject<AddressRoot>(streamTask);
            if (addressRoot?.features.Count < 1)
            {
                Debug.Log($"No Town found from Postal Code: " + postalCode);
                ToastNotification.Show("No Town found from Postal Code: " + postalCode, 3f, "alert");
            }

            var townList = addressRoot.features.Select(addressFeature => new AddressModel { Address = addressFeature});
            // Builds a slash-led list of city names used only for the log, for example /A/B for
            // two towns.
            var townListString = townList.Aggregate(string.Empty, (current, address) => current + '/' + address.Address.properties.city);
            stopwatch.Stop();
            var timespan = stopwatch.ElapsedMilliseconds;
            Debug.Log(String.Format("Town found: {0} - {1}ms",  townListString, timespan));
            return townList.ToList();
        }
        
        /// <summary>
        /// Returns base/apiRequest?query with each key and value escaped, so a value of 75 001 is
        /// sent as 75%20001. An empty base URL yields an empty string.
        /// </summary>
        private string PrepareGeoApiUrl(string apiRequest, Dictionary<string, string> userQuery)
        {
            if (string.IsNullOrEmpty(geoAddressSearchUrl))
            {
                Debug.Log("Geo API Url error");
                return string.Empty;
            }
            var baseApiUrl = geoAddressSearchUrl;
            
            var queryString = string.Join("&", userQuery.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
            var webPortalUserQuery = baseApiUrl + "/" + apiRequest + "?" + queryString;
            Debug.Log("API Query : " + webPortalUserQuery);
            
            return webPortalUserQuery;
        }
        
        /// <summary>
        /// Looks up at most 10 parcels and asks for their true geometry. Number and sheet default
        /// to empty and are still sent as empty parameters, as is q. The URL is built inline with
        /// the same encoding that PrepareGeoApiUrl uses.
        /// </summary>
        public async Task<List<ParcelModel>> GetGeoPortalParcelListAsync(string municipalityCode, string departmentCode, string section, string number = "", string sheet = "")
        {
            var stopwatch = Stopwatch.StartNew();
            var queryParameters = new Dictionary<string, string>
            {
                { "q", ""},
                { "index", "parcel" },
                { "limit", "10" },
                { "municipalitycode", municipalityCode },
                { "departmentcode", departmentCode },
                { "number", number },
                { "section", section },
                { "sheet", sheet },
                { "returntruegeometry", "true" }
            };
            
            var client = new HttpClient();
            var queryString = string.Join("&", queryParameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
            var baseApiUrl = geoAddressSearchUrl;
            var urlWebPortalUserQuery = baseApiUrl + "/search?" + queryString;
            
            Debug.Log("Parcel URL: " + urlWebPortalUserQuery);
            var webPortalUserQueryResult = await client.GetStringAsync(urlWebPortalUserQuery);
            var parcelRoot = JsonConvert.DeserializeObject<ParcelRoot>(webPortalUserQueryResult);
            
            var modelParcelList = parcelRoot.features.Select(parcelFeature => new ParcelModel { Parcel = parcelFeature}).ToList();
            
            stopwatch.Stop();
            var timespan = stopwatch.ElapsedMilliseconds;
            Debug.Log(String.Format("New ParcelQuery: {0} - {1}ms", urlWebPortalUserQuery, timespan));

            // Logs each parcel's summary; the list itself is returned unchanged.
            foreach (var model in modelParcelList)
            {
                Debug.Log("Parcel Infos: " + model.Parcel.properties.FullInfos);
            }
            
            return modelParcelList.ToList();
        }
    }
}
