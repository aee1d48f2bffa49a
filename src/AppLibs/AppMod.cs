/*
 * Static helpers for number checks, JSON conversion, property copying by reflection, time units,
 * whitespace cleanup, device location and driving directions. Each method catches exceptions
 * itself instead of throwing, so callers learn of failure through defaults, error strings or
 * partly filled models. GetLocation tries the cached position, then a fresh fix, then reverse
 * geocodes it. GetDirections builds a query from two stops, fetches it through HttpHelper and
 * walks the dynamic reply into an AppDirectionsModel.
 */
using CabClients.AppModel;
using CabClients.AppServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection;

namespace CabClients.AppLibs
{
    public static class AppMod
    {
        /// <summary>
        /// True only for text that parses as a long: "42" and "-7" pass, while "3.5", "", null and
        /// values beyond Int64 range give false.
        /// </summary>
        public static bool IsNumeric(string abc)
        {
            bool Result = false;
            try
            {
                long l;
                Result = long.TryParse(abc, out l);
            }
            catch (Exception) {}
            return Result;
        }

        /// <summary>
        /// Returns either an instance of mType or a string starting "JsonToClass: " on failure, so
        /// callers must check the result's type before casting; the JSON literal null yields null.
        /// </summary>
        public static async Task<object> JsonToClass(string strJson, Type mType)
        {
            object Result;
            try
            {
                Result = JsonConvert.DeserializeObject(strJson, mType);
            }
            catch (Exception e)
            {
                Result = "JsonToClass: " + e.Message;
            }

            await Task.Run(() => { return true; });
            return Result;
        }

        public static string JsonFromClass(object obj) // Dynamic Class to Json String
        {
            try
            {
                return JsonConvert.SerializeObject(obj);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                // A failed serialization returns an ordinary-looking string rather than JSON, so
                // callers cannot tell the two apart by type.
                return "JsonFromClass: " + e.Message;
            }
        }

        /// <summary>
        /// Copies each public property whose name and simple type name match. A match on simple
        /// name alone can pair unrelated types from different namespaces, and read-only targets
        /// also fail; SetValue errors are caught per property so the rest still copy. A null
        /// argument is caught by the outer handler, and nothing is copied.
        /// </summary>
        public static void CopyObjectProperties(object pObjSrc, object pObjDest)
        {
            try
            {
                PropertyInfo[] SourceProperties = pObjSrc.GetType().GetProperties();
                PropertyInfo[] DestProperties = pObjDest.GetType().GetProperties();

                foreach (PropertyInfo srcProp in SourceProperties)
                {
                    foreach (PropertyInfo destProp in DestProperties)
                    {
                        if (srcProp.Name == destProp.Name && srcProp.PropertyType.Name == destProp.PropertyType.Name)
                        {
                            try
                            {
                                destProp.SetValue(pObjDest, srcProp.GetValue(pObjSrc, null), null);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        public static long SecondsToTicks(long pSecs)
        {
            long Result = 0;
            try
            {
                // Multiplies seconds into ticks: 2 becomes 20,000,000. Very large inputs overflow
                // silently, since the code is unchecked.
                Result = pSecs * TimeSpan.TicksPerSecond;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return Result;
        }

        /// <summary>
        /// Only Environment.NewLine is replaced, so other line endings and tabs survive. "  a   b
        /// " becomes "a b"; a null input is caught and returns "".
        /// </summary>
        public static string StringFixChars(this string s)
        {
            string Result = "";
            try
            {
                Result = s;
                Result = Result.Replace(Environment.NewLine, " ");
                Result = Result.Trim();
                while (Result.Contains("  "))
                    Result = Result.Replace("  ", " ");
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return Result;
        }

        public static async Task<AppLatLonAddModel> GetLocation()
        {
            AppLatLonAddModel Loc = new AppLatLonAddModel();

            try
            {
                // The cached position may be stale but returns without waiting; a fresh fix with a
                // five second limit is requested only when none is cached.
                Microsoft.Maui.Devices.Sensors.Location? location = await Geolocation.Default.GetLastKnownLocationAsync();
                if (location == null)
                {
                    GeolocationRequest request = new GeolocationRequest
                    {
                        DesiredAccuracy = GeolocationAccuracy.Best,
                        Timeout = TimeSpan.FromSeconds(5)
                    };
                    location = await Geolocation.Default.GetLocationAsync(request);
                }

                if (location != null)
                {
                    Loc.Lat = Math.Round(location.Latitude, 8);
                    Loc.Lng = Math.Round(location.Longitude, 8);
                    Placemark? placemark = (await Geocoding.Default.GetPlacemarksAsync(Loc.Lat, Loc.Lng))?.FirstOrDefault();
                    if (placemark != null)
                    {
                        // Empty placemark parts still keep their separators, giving text such as "
                        // , , City, Region".
                        Loc.Address = placemark.Thoroughfare + " " + placemark.SubThoroughfare + ", " + placemark.SubLocality + ", " + placemark.Locality + ", " + placemark.AdminArea;
                        Loc.Locality = placemark.Locality;
                        Loc.AdminArea = placemark.AdminArea;
                    }


                }
            }
            catch (Exception ex)
            {
                // On failure, for example denied permission, Loc returns with whatever fields were
                // already set, possibly none.
                Gbl.HttpLogError("AppMod.GetLocation:" + ex.Message);
            }

            return Loc;
        }

        public static async Task<AppDirectionsModel> GetDirections(TripStopListViewItem Src, TripStopListViewItem Dest)
        {
            AppDirectionsModel Result = new AppDirectionsModel();

            try
            {
                string mode = "driving";
                // ToString uses the current culture, so in a comma-decimal culture 12.5 and 3.25
                // give "12,5;3,25". The semicolon keeps the pair separate while commas become
                // dots, giving "12.5;3.25", and it then becomes the comma in "12.5,3.25".
                string lat1 = Src.StartLocation.Lat.ToString() + ";" + Src.StartLocation.Lng.ToString() ;
                lat1 = lat1.Replace(",",".").Replace(";",",");
                string lat2 = Dest.StartLocation.Lat.ToString() + ";" + Dest.StartLocation.Lng.ToString() ;
                lat2 = lat2.Replace(",", ".").Replace(";", ",");
                string key = Constants.GoogleMapsApiKey;
                String Params = "?mode=" + mode
                    + "&origin=" + lat1
                    + "&destination=" + lat2
                    + "&key=" + key;
                // The reply is read as dynamic, so a missing member such as routes raises a
                // runtime binder exception that the handler below catches.
                dynamic reply = JsonConvert.DeserializeObject<dynamic>(await HttpHelper.HttpGetRequest(
                    AppConfigModel.UrlDirections,
                    "directions/json",
                    Params));

                // Origin and destination are filled only after the request returns, so a failed
                // request leaves them empty.
                Result.Origin.Address = Src.StartLocation.Address;
                Result.Origin.Lat = Src.StartLocation.Lat;
                Result.Origin.Lng = Src.StartLocation.Lng;
                Result.Destination.Address = Dest.StartLocation.Address;
                Result.Destination.Lat = Dest.StartLocation.Lat;
                Result.Destination.Lng = Dest.StartLocation.Lng;

                foreach (var route in reply.routes)
                    foreach (var leg in route.legs)
                    {
                        // With several routes or legs, each pass overwrites distance and duration,
                        // leaving the last leg's values, while Steps collects the steps of every
                        // leg.
                        Result.DistanceText = leg.distance.text;
                        Result.DistanceValue = leg.distance.value;
                        Result.DurationText = leg.duration.text;
                        Result.DurationValue = leg.duration.value;

                        foreach (var step in leg.steps)
                        {
                            // The nested initializers set Lat and Lng on the existing
                            // StartLocation and EndLocation objects rather than creating new ones,
                            // so TripStopListViewItem must create them itself.
                            TripStopListViewItem tl = new TripStopListViewItem()
                            {
                                StartLocation =
                                {
                                    Lat = step.start_location.lat,
                                    Lng = step.start_location.lng
                                },
                                EndLocation =
                                {
                                    Lat = step.end_location.lat,
                                    Lng = step.end_location.lng
                                }
                            };
                            Result.Steps.Add(tl);
                        }
                    }
            } 
            catch (Exception ex) 
            {
                // Any failure returns Result with whatever fields had been set, so an empty Steps
                // list may mean an error.
                Gbl.HttpLogError("Gbl.GetDirections:" + ex.Message);
            }

            return Result;
        }
    }
}
