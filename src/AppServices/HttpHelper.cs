using CabClients.AppModel;

namespace CabClients.AppServices
{
    public static class HttpHelper
    {
        static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Posts the form to the office's API (AppConfigModel.UrlApi + pPath) and returns the reply's text.
        /// </summary>
        public static async Task<string> HttpPostRequest(string pPath, HttpContent pContent)
        {
            using HttpResponseMessage response = await client.PostAsync(AppConfigModel.UrlApi + pPath, pContent);
            return await response.Content.ReadAsStringAsync();
        }

        public static async Task<string> HttpGetRequest(string pBaseUrl, string pPath, string pQuery)
        {
            return await client.GetStringAsync(pBaseUrl + pPath + pQuery);
        }
    }
}
