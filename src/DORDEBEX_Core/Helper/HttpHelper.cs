using System.Text;
using DORDEBEX_Common.Log;
using Newtonsoft.Json;

namespace DORDEBEX_Core.Helper
{
    public static class HttpHelper
    {
        private static readonly HttpClient Client = new HttpClient();

        /// <summary>
        /// Posts data as JSON and reads the reply as T. Throws when the server cannot be reached or
        /// answers an error status.
        /// </summary>
        public static T Post<T>(string url, object data, string remark)
        {
            var json = JsonConvert.SerializeObject(data);
            using var content = new StringContent(json, Encoding.UTF8, "application/json");
            using var response = Client.PostAsync(url, content).GetAwaiter().GetResult();
            var reply = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            WriteLog.GetLog("HttpHelper").Write($"{url} {(int)response.StatusCode} 请求:{json} 响应:{reply}", remark);
            response.EnsureSuccessStatusCode();
            return JsonConvert.DeserializeObject<T>(reply);
        }
    }
}
