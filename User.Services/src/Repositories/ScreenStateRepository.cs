/*
 * Holds the latest playback state the screen reported (the on flag, item ID, position and optional
 * duration) and forwards each report to every HubOnline client.
 */
using User.Interfaces.Models;
using User.Interfaces;
using Microsoft.AspNetCore.SignalR;
using Common;

namespace User.Services.Repositories;

internal sealed class ScreenStateRepository : IScreenStateRepository
{
	private readonly IHubContext<HubOnline> hubContext;

	public ScreenStateRepository(IHubContext<HubOnline> hubContext)
	{
		this.hubContext = hubContext;
	}

	public bool State { get; private set; }
	public string? ID { get; private set; }
	public double CurrentTime { get; private set; }
	public double? Duration { get; private set; }

	public void ChangeState(ScreenChangeStateMessage m)
	{
		this.State = m.State;
		this.ID = m.ID;
		this.CurrentTime = m.CurrentTime;
		this.Duration = m.Duration;

		// The send is not awaited, so the properties are updated at once and send errors don't
		// reach the caller.
		this.hubContext.Clients.All.SendAsync("postChangeState", m);
	}
}
