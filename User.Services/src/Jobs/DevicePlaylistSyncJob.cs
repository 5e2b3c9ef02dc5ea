/*
 * Quartz job that runs one BackendSyncClient.Process pass with the scheduler's cancellation token.
 * Schedule registers it in "user-group" under its type name, with a trigger that fires once right
 * away; DisallowConcurrentExecution keeps runs of the same job key from overlapping.
 */
using Quartz;
using Shared;
using User.Services.Services;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace User.Services.Jobs;

[DisallowConcurrentExecution]
internal sealed class DevicePlaylistSyncJob: IJob
{
    private BackendSyncClient syncClient;

    public DevicePlaylistSyncJob(BackendSyncClient syncClient) => this.syncClient = syncClient;

    public async Task Execute(IJobExecutionContext ctx)
    {
        await syncClient.Process(ctx.CancellationToken);
    }

    public static async Task Schedule(IScheduler s, ILogger logger)
    {
        var key = typeof(DevicePlaylistSyncJob).Name;

        try
        {
            var job = JobBuilder.Create<DevicePlaylistSyncJob>()
                    .WithIdentity(key, "user-group")
                    .Build();

            var trigger = TriggerBuilder.Create()
                    .WithIdentity(key.AsKey("trigger"), "user-group")
                    .StartAt(DateTimeOffset.UtcNow)
                    .Build();
            
            await s.ScheduleJob(job, trigger);
        }
        catch (Exception x)
        {
            // Scheduling errors, such as a job key that already exists, are logged as a warning
            // and not rethrown.
            logger.LogWarning("Failed to schedule '{0}' job: {1}", key, x.Message);
        }
    }
}
