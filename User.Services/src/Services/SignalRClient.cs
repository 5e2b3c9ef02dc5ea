/*
 * Keeps a SignalR connection from this device to the server's device hub, identified by the device
 * fingerprint in the query string. When the server sends "deviceLibraryChanged", it schedules a
 * playlist sync job. StartAsync builds the connection and makes the first connect in the
 * background, retrying every 3 seconds, so host startup doesn't wait for the server. After that,
 * automatic reconnect retries every 2 seconds. StopAsync sets the stopping flag before stopping
 * the connection, so the retry loop and the Closed handler make no further starts.
 */
using Common;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using Quartz;
using User.Services.Jobs;

namespace User.Services.Services;

public class SignalRClient : IHostedService
{
	private readonly ConfigGeneral config;
	private readonly SystemInfo systemInfo;
	private readonly ILogger<SignalRClient> logger;
	private readonly IServiceProvider serviceProvider;
	/// <summary>
	/// connection is null until StartAsync runs. stopping is set only by StopAsync and read by the
	/// restart paths.
	/// </summary>
	private HubConnection connection;
	private bool stopping;

	public SignalRClient(ConfigGeneral config, SystemInfo systemInfo, MassTransit.IBus bus, IServiceProvider serviceProvider, ILogger<SignalRClient> logger)
	{
		this.config = config;
		this.systemInfo = systemInfo;
		this.logger = logger;
		this.serviceProvider = serviceProvider;
	}

	public async Task StartAsync(CancellationToken cancellationToken)
	{
		connection = new HubConnectionBuilder()
					.WithUrl(config.ServerUrl + "/hubs/device?deviceId=" + systemInfo.DeviceFingerprint)
					.WithAutomaticReconnect(new InfiniteRetryPolicy())
					.WithKeepAliveInterval(TimeSpan.FromSeconds(30))
					.Build();

		connection.On("deviceLibraryChanged", async () =>
		{
			// The scheduler is fetched from the service provider each time the event arrives.
			await DevicePlaylistSyncJob.Schedule(await serviceProvider.GetRequiredService<ISchedulerFactory>().GetScheduler(), logger);
		});

		// Closed fires once automatic reconnect gives up, so a manual start is needed here; the
		// delay is 0, 1 or 2 whole seconds. A stop by the host closes it too, and is not undone.
		connection.Closed += async (e) =>
		{
			if (stopping) return;
			logger.LogWarning("Connection closed [{0}], trying to reconnect...", e?.Message ?? "?");

			await Task.Delay(Random.Shared.Next(0, 3) * 1000);
			await connection.StartAsync();
		};
		connection.Reconnecting += async (e) =>
		{
			logger.LogWarning("Reconnecting... [{0}]", e?.Message ?? "?");
		};
		connection.Reconnected += async (connectionId) =>
		{
			logger.LogInformation("Reconnected [{0}]", connectionId);
		};

		// Running the first connect here lets StartAsync return at once. Because the delegate is
		// async, the thread ends at its first incomplete await and the loop continues on pool
		// threads.
		new Thread(async () =>
		{
			while (!stopping)
			{
				try
				{
					await connection.StartAsync();
					break;
				}
				catch (Exception ex)
				{
					logger.LogWarning("Can't connect: {0}", ex.Message);
					await Task.Delay(3000, cancellationToken);
				}
			}
		}) { IsBackground = true }.Start();
	}
	public async Task StopAsync(CancellationToken cancellationToken)
	{
		stopping = true;
		if(connection != null)
		    await connection.StopAsync(cancellationToken);
	}

	/// <summary>
	/// Always returns 2 seconds and never null, so automatic reconnect does not stop on its own.
	/// </summary>
	private sealed class InfiniteRetryPolicy : IRetryPolicy
	{
		public TimeSpan? NextRetryDelay(RetryContext retryContext) => TimeSpan.FromSeconds(2);
	}
}
