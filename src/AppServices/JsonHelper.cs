/*
 * Static helpers that read JSON reply strings from a "success" flag or from a named key or path.
 * IsJsonResponse only looks for the flag as text. The other methods parse the text with Newtonsoft
 * JObject. Each method catches every exception and returns false, an empty string or null instead
 * of throwing.
 */
using Microsoft.Maui.Controls;
using Newtonsoft.Json.Linq;

namespace CabClients.AppServices
{
    public static class JsonHelper
    {
        /// <summary>
        /// The quotes around true mean this matches only a string value written with no spaces; a
        /// bare boolean like "success":true or "success": "true" does not match.
        /// </summary>
        public static string JsonRespTrue = "\"success\":\"true\"";
        public static string JsonRespFalse = "\"success\":\"false\"";
        //------------------------------------------------
        public static bool IsJsonResponse(string pJson)
        {
            // A null pJson throws on Contains and falls to the catch, giving false.
            try
            {
                if (pJson.Contains(JsonRespTrue) || pJson.Contains(JsonRespFalse))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
        //------------------------------------------------
        public static bool IsSuccessTrue(string pJson)
        {
            try
            {
                bool resp = false;
                if (!string.IsNullOrEmpty(pJson))
                {
                    JObject obj = JObject.Parse(pJson);
                    // The bool cast accepts JSON true or false and also strings such as "true". A
                    // missing "success" key makes the cast throw, so the method returns false.
                    resp = (bool)obj.GetValue("success");
                }
                return resp;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // Bad JSON or a non-boolean "success" only logs the message and reports false.
                return false;
            }
        }
        //------------------------------------------------
        public static async Task<bool> GetSuccessValue(string pJson)
        {
            try
            {
                bool resp = false;
                if (!string.IsNullOrEmpty(pJson))
                {
                    JObject obj = JObject.Parse(pJson);
                    resp = (bool)obj.GetValue("success");
                }
                // The value is already computed at this point, so parsing runs on the caller's
                // thread and Task.Run only wraps the result.
                return await Task.Run(() =>
                {
                    return resp;
                });
            }
            catch (Exception)
            {
                return false;
            }
        }
        //------------------------------------------------
        public static async Task<string> GetKeyValue(string pJson, string pKeyName)
        {
            try
            {
                string resp = string.Empty;
                if(!string.IsNullOrEmpty(pJson))
                {
                    JObject obj = JObject.Parse(pJson);
                    // A missing key gives null here, which throws and returns an empty value.
                    resp = obj.GetValue(pKeyName).ToString();
                }    
                return await Task.Run(() =>
                {
                    return resp;
                });
            }
            catch (Exception)
            {
                // On failure the value is empty, as for an empty reply.
                return string.Empty;
            }
        }
        //------------------------------------------------
        public static object GetObjectByPath(object pObj, string pJson, string pKeyName)
        {
            try
            {
                JObject json = JObject.Parse(pJson);
                // The path uses SelectToken syntax, such as "data.items". A missing path gives
                // null, so ToString throws and the method returns null.
                var data_v = json.SelectToken(pKeyName);
                // pObj must be non-null and is used only for its runtime type; for example,
                // passing an empty List<T> returns a new List<T>.
                return Newtonsoft.Json.JsonConvert.DeserializeObject(data_v.ToString(), pObj.GetType());
            }
            catch (Exception)
            {
                return null;
            }

        }
        //------------------------------------------------
    }
}
