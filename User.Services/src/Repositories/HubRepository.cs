/*
 * Pushes copy and download job status to every client of the HubOnline SignalR hub, with one event
 * name per call: progress, error and completed for each kind of job. Error events send the item
 * and the error text as two separate arguments, while the other events send only the item. Every
 * method awaits the send, so a failed send surfaces to the caller.
 */
using Common;
using Microsoft.AspNetCore.SignalR;
using User.Interfaces;
using User.Interfaces.Models;

namespace User.Services.Repositories;

internal sealed class HubRepository : IHubRepository
{
	private readonly IHubContext<HubOnline> hubContext;

	public HubRepository(IHubContext<HubOnline> hubContext)
	{
		this.hubContext = hubContext;
	}

	public async Task CopyProgress(JExternalStorageItemCopyWrapper m)
	{
		await this.hubContext.Clients.All.SendAsync("copyProgress", m);
	}

	public async Task CopyError(JExternalStorageItemCopyWrapper m, string error)
	{
		await this.hubContext.Clients.All.SendAsync("copyError", m, error);
	}

	public async Task CopyCompleted(JExternalStorageItemCopyWrapper m)
	{
		await this.hubContext.Clients.All.SendAsync("copyCompleted", m);
	}

	public async Task DownloadProgress(JDownloadItem m)
	{
		await this.hubContext.Clients.All.SendAsync("downloadProgress", m);
	}

	public async Task DownloadError(JDownloadItem m, string error)
	{
		await this.hubContext.Clients.All.SendAsync("downloadError", m, error);
	}
	public async Task DownloadCompleted(JDownloadItem m)
	{
		await this.hubContext.Clients.All.SendAsync("downloadCompleted", m);
	}
}
