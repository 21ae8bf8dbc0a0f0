using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Tao.Helper
{
    public class WebApiHelper
    {
        private static readonly HttpClient client = new HttpClient();

        public static async Task<VersionModel> GetLatestVersion(string url, string productCode, string licenseData)
        {
            var response = await client.GetAsync($"{url}?productCode={Uri.EscapeDataString(productCode)}&licenseData={Uri.EscapeDataString(licenseData)}");
            response.EnsureSuccessStatusCode();
            return JsonConvert.DeserializeObject<VersionModel>(await response.Content.ReadAsStringAsync());
        }
    }
}
