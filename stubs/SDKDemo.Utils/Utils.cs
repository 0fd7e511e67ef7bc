// Stand-in for SDKDemo.Utils: Download fetches a file, JsonHelper hands on to Newtonsoft.Json.
using System.IO;
using System.Net.Http;
using Newtonsoft.Json;

namespace SDKDemo.Utils
{
    public static class Download
    {
        private static readonly HttpClient client = new HttpClient();

        public static void Downlaod(string url, string path)
        {
            var bytes = client.GetByteArrayAsync(url).GetAwaiter().GetResult();
            File.WriteAllBytes(path, bytes);
        }
    }

    public static class JsonHelper
    {
        public static T DeserializeObject<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }
}
