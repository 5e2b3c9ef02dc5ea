using System.Net.NetworkInformation;
using System.Net.Sockets;
using Microsoft.Extensions.Logging;

namespace User.Services.Helpers
{
    public class ScannerService(ILogger<ScannerService> logger)
    {
        /// <summary>
        /// Returns one entry for every state, including states with no hosts.
        /// </summary>
        public async Task<HostScanResult[]> Scan(string filter)
        {
            var r = new Dictionary<HostScanState, List<string>>()
            {
                { HostScanState.Anonymous, new() },
                { HostScanState.BasicAuth, new() },
                { HostScanState.DigestAuth, new() },
                { HostScanState.Inaccessible, new() },
            };

            logger.LogInformation("Scanning local network for TVs with filter '{Filter}'", filter);

            // The probes are mostly network waits, so parallelism is set far above the core count.
            await Parallel.ForEachAsync(scan(filter),
                new ParallelOptions() { MaxDegreeOfParallelism = Environment.ProcessorCount * 10 },
                async (result, _) =>
                {
                    using var client = new DLNAClient(result.Item1);
                    var state = await client.State;
                    if (state != HostScanState.Inaccessible)
                        logger.LogInformation("\t{0}: {1}", result.Item1, state);
                    // The shared dictionary lists are not thread-safe, so adds from parallel
                    // probes are serialized.
                    lock (r)
                        r[state].Add(result.Item1);
                });

            return r.Select(kv => new HostScanResult(kv.Key, kv.Value.ToArray())).ToArray();

        }

        private IEnumerable<Tuple<string, UnicastIPAddressInformation>> scan(string filter)
        {
            foreach (var ni in NetworkInterface
                    .GetAllNetworkInterfaces()
                    .Where(p => p.SupportsMulticast && (p.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || p.NetworkInterfaceType == NetworkInterfaceType.Ethernet)))
            {
                logger.LogInformation("Scanning {0}...", ni.Name);

                foreach (var p in ni.GetIPProperties().UnicastAddresses)
                {
                    if (p.Address.AddressFamily != AddressFamily.InterNetwork)
                        continue;
                    // Only /24 networks are enumerated; hosts 1 to 254 are built from the first
                    // three octets.
                    if (p.PrefixLength != 24)
                        continue;
                    var octets = p.Address.GetAddressBytes();

                    for (var i = 1; i < 255; ++i)
                    {
                        string a = $"{octets[0]}.{octets[1]}.{octets[2]}.{i}";
                        // Only the address that exactly equals the filter is yielded, so at most
                        // one host per matching interface is probed.
                        if (a != filter)
                            continue;
                        yield return new Tuple<string, UnicastIPAddressInformation>(a, p);
                    }
                }
            }
        }
    }
}
