namespace User.Services.Helpers
{
    /// <summary>
    /// The hosts found in one access state.
    /// </summary>
    public sealed record HostScanResult(HostScanState State, string[] Hosts);
}
