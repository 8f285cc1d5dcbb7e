/*
 * Tests two shared services: the localization singleton switching languages, and the update client
 * against a throwaway HTTP server. ServeOnce starts the listener before returning, so the client
 * can connect right away. Its task hands back the request line, so the test can check the exact
 * path and query the client sent.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using DataAcquisition.Services.Localization;
using DataAcquisition.Services.Update;
using Xunit;

namespace Enterprise.Tests
{
    public class SharedServicesTests
    {
        [Fact]
        public void Localization_SetLanguage_SwitchesTexts_AndUnknownKeyComesBackAsKey()
        {
            LocalizationService loc = LocalizationService.Instance;
            try
            {
                // The singleton is shared, so the finally block puts English back for other tests.
                loc.SetLanguage("fr-FR");
                Assert.Equal("fr-FR", loc.CurrentCulture.Name);
                Assert.Equal("Erreur de connexion", loc["DaConnectionErrorTitle"]);

                loc.SetLanguage("en-US");
                Assert.Equal("Connection Error", loc["DaConnectionErrorTitle"]);
                // An unknown key comes back as the key itself.
                Assert.Equal("NoSuchKey", loc["NoSuchKey"]);
            }
            finally
            {
                loc.SetLanguage("en-US");
            }
        }

        /// <summary>
        /// A one-request HTTP server on 127.0.0.1; the task gives the request line it received.
        /// </summary>
        private static (string Url, Task<string?> RequestLine) ServeOnce(string status, string body)
        {
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Task<string?> requestLine = Task.Run(async () =>
            {
                try
                {
                    using TcpClient client = await listener.AcceptTcpClientAsync();
                    NetworkStream stream = client.GetStream();
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    string? line = await reader.ReadLineAsync();
                    // Skips the headers up to the blank line that ends them, or to the end of the
                    // stream.
                    while (!string.IsNullOrEmpty(await reader.ReadLineAsync())) { }
                    byte[] content = Encoding.UTF8.GetBytes(body);
                    byte[] head = Encoding.ASCII.GetBytes(
                        $"HTTP/1.1 {status}\r\nContent-Type: application/json\r\nContent-Length: {content.Length}\r\nConnection: close\r\n\r\n");
                    await stream.WriteAsync(head);
                    await stream.WriteAsync(content);
                    return line;
                }
                finally
                {
                    // Stopped in finally so the port is released even if accepting or reading
                    // fails.
                    listener.Stop();
                }
            });
            return ($"http://127.0.0.1:{port}", requestLine);
        }

        [Fact]
        public async Task UpdateService_ReadsLatestVersion_AndServerErrorEndsInHttpRequestException()
        {
            var (url, request) = ServeOnce("200 OK", "{\"Version\":\"2.3.1\"}");
            UpdateInfo info = await new UpdateService().GetLatestVersionAsync(url, default, app: "DataAnalysis");
            Assert.Equal("2.3.1", info.Version);
            // The service appends /api/update/latest, with the app as a query parameter, to the
            // given base address.
            Assert.Equal("GET /api/update/latest?app=DataAnalysis HTTP/1.1", await request);

            (url, request) = ServeOnce("500 Internal Server Error", "");
            await Assert.ThrowsAsync<HttpRequestException>(() => new UpdateService().GetLatestVersionAsync(url, default, "DataReporting"));
            // Awaiting the server task lets it finish and surfaces any exception it hit.
            await request;
        }
    }
}
