using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace ZENVOFEN.Utility
{
    public static class HttpUtility
    {
        /// <summary>
        /// Posts the fields as a form to the address and answers the page's text, whatever its
        /// status.
        /// </summary>
        public static async Task<string> ExecuteHttp(string url, Dictionary<string, string> fields)
        {
            using (var client = new HttpClient())
            using (var response = await client.PostAsync(url, new FormUrlEncodedContent(fields)).ConfigureAwait(false))
            {
                return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
        }
    }
}
