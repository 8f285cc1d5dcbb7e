using System;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace DataAcquisition.Services.Update
{
    /// <summary>
    /// Asks the update server for the latest version of an application.
    /// </summary>
    public class UpdateService
    {
        private static readonly HttpClient _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

        /// <summary>
        /// GETs {serverUrl}/api/update/latest?app={app} and reads {"Version":"x.y.z"}. A failing or
        /// unreachable server ends in HttpRequestException.
        /// </summary>
        public async Task<UpdateInfo> GetLatestVersionAsync(string serverUrl, CancellationToken cancellationToken = default, string? app = null)
        {
            string url = $"{serverUrl}/api/update/latest?app={Uri.EscapeDataString(app ?? "")}";
            using HttpResponseMessage response = await _httpClient.GetAsync(url, cancellationToken);
            response.EnsureSuccessStatusCode();
            string json = await response.Content.ReadAsStringAsync(cancellationToken);
            return JsonSerializer.Deserialize<UpdateInfo>(json) ?? new UpdateInfo();
        }
    }
}
