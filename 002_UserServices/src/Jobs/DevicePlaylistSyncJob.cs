using Quartz;
using Shared;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using YtSync = User.Services.Services.BackendSyncClient;

namespace User.Services.Jobs;

/// <summary>
/// Quartz never runs two instances of this job at once; a trigger firing while a sync is still
/// running waits for it.
/// </summary>
[DisallowConcurrentExecution]
internal sealed class DevicePlaylistSyncJob: IJob
{
    private YtSync fi;

    public DevicePlaylistSyncJob(YtSync sc) => fi = sc;

    public async Task Execute(IJobExecutionContext ctx)
    {
        await fi.Process(ctx.CancellationToken);
    }

    /// <summary>
    /// Schedules a single run starting now; the trigger has no repeat, so the sync happens once per
    /// scheduling.
    /// </summary>
    public static async Task Schedule(IScheduler s, ILogger logger)
    {
        var key = typeof(DevicePlaylistSyncJob).Name;
        var keyId = $"{key}";

        // A scheduling failure, such as a job with this identity already existing, is only logged
        // as a warning and not rethrown.
        try
        {
            var job = JobBuilder.Create<DevicePlaylistSyncJob>()
                    .WithIdentity(keyId, "user-group")
                    .Build();

            var trigger = TriggerBuilder.Create()
                    .WithIdentity(key.AsKey("trigger"), "user-group")
                    .StartAt(DateTimeOffset.UtcNow)
                    .Build();
            
            await s.ScheduleJob(job, trigger);
        }
        catch (Exception x)
        {
            logger.LogWarning("Failed to schedule '{0}' job: {1}", keyId, x.Message);
        }
    }
}
