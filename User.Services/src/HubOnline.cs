using Microsoft.AspNetCore.SignalR;

namespace User.Services;

/// <summary>
/// The hub the phone's page connects to; the server side only broadcasts through it.
/// </summary>
public sealed class HubOnline : Hub
{
}
