using System.Net;
using System.Net.NetworkInformation;

namespace User.Services.Helpers;

/// <summary>
/// IP address range active on network interface.
/// </summary>
public sealed record ActiveNetworkInterface (string Name, IPAddress Address, IPAddress Mask, IPAddress First, IPAddress Last)
{
    /// <summary>
    /// Shows the stored range as is; First and Last are not recomputed.
    /// </summary>
    public override string ToString () => $"{Name}: {Address} / {Mask} ({First} - {Last})";
}
