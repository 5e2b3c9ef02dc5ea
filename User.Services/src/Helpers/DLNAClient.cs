using System.Net;

namespace User.Services.Helpers
{
    /// <summary>
    /// Probes a TV's web server with a GET of its root, telling from the answer how it may be
    /// accessed.
    /// </summary>
    public sealed class DLNAClient : IDisposable
    {
        private readonly HttpClient http = new() { Timeout = TimeSpan.FromSeconds(2) };

        public DLNAClient(string host) => State = probe(host);

        public Task<HostScanState> State { get; }

        private async Task<HostScanState> probe(string host)
        {
            try
            {
                using var response = await http.GetAsync($"http://{host}/");
                if (response.IsSuccessStatusCode) return HostScanState.Anonymous;

                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    var schemes = response.Headers.WwwAuthenticate.Select(p => p.Scheme).ToArray();
                    if (schemes.Contains("Basic", StringComparer.OrdinalIgnoreCase)) return HostScanState.BasicAuth;
                    if (schemes.Contains("Digest", StringComparer.OrdinalIgnoreCase)) return HostScanState.DigestAuth;
                }
            }
            catch (Exception)
            {
                // no answer
            }

            return HostScanState.Inaccessible;
        }

        public void Dispose() => http.Dispose();
    }
}
