// The agreement (privacy protocol) service client (routes in JsonHttp.cs).
using System.Net.Http;
using System.Threading.Tasks;
using BraroNia.Services.Core;
using Newtonsoft.Json;
using UnityEngine.Scripting;

namespace BraroNia.Agreement.V1
{
    [Preserve]
    public class FetchRequest
    {
        [JsonProperty("distroid")] public string Distroid { get; set; }
    }

    /// <summary>The latest protocol of a distro: the address of its page and its version.</summary>
    [Preserve]
    public class FetchReply
    {
        [JsonProperty("protocol")] public string Protocol { get; set; }
        [JsonProperty("version")] public long Version { get; set; }
    }

    public class AgreementClient
    {
        private readonly string _baseUrl;

        /// <summary>The client the privacy pages are fetched with as well.</summary>
        public readonly HttpClient _httpClient;

        public AgreementClient(string baseUrl, HttpClient httpClient)
        {
            _baseUrl = baseUrl;
            _httpClient = httpClient;
        }

        public Task<FetchReply> QueryLatestProtocolAsync(FetchRequest request) =>
            JsonHttp.PostAsync<FetchReply>(_httpClient, _baseUrl, "agreement/latest", request,
                (status, body) => new HttpRequestException($"agreement/latest failed ({status}): {body}"));

        /// <summary>Open the privacy page (through the privacy view manager that holds this client).</summary>
        public void ShowPrivacyPage(int sortingOrder, System.Action callback) =>
            BraroNia.Privacy.PrivacyViewManager.Instance.ShowPrivacyPage(sortingOrder, callback);
    }
}
