using MassTransit;
using Microsoft.Extensions.DependencyInjection;
using Quartz;
using User.Interfaces;
using User.Services.Consumers;
using User.Services.Helpers;
using User.Services.Jobs;
using User.Services.Repositories;
using User.Services.Services;

namespace User.Services;

public static class Register
{
    public static IServiceCollection AddUserServices(this IServiceCollection s)
    {
        s.AddSingleton<IPlaylistRepository, PlaylistRepository>();
        s.AddSingleton<IOverlaysRepository, OverlaysRepository>();
        s.AddSingleton<IScreenStateRepository, ScreenStateRepository>();
        s.AddSingleton<IHubRepository, HubRepository>();
        s.AddSingleton<IPlaylistService, PlaylistService>();
        s.AddSingleton<IControlService, ControlService>();
        s.AddSingleton<ExternalStorageInfo>();
        s.AddSingleton<IExternalStorageRepository, ExternalStorageRepository>();
        s.AddSingleton<VideoInfoReader>();
        s.AddSingleton<GIF2PNGConverter>();

        // The central server link: the hub connection schedules the library sync.
        s.AddHttpClient<BackendClient>();
        s.AddHttpClient<BackendSyncClient>();
        s.AddTransient<DevicePlaylistSyncJob>();
        s.AddQuartz();
        s.AddQuartzHostedService();
        s.AddMassTransit(x =>
        {
            x.AddConsumer<PlayPauseConsumer>();
            x.UsingInMemory((context, cfg) => cfg.ConfigureEndpoints(context));
        });
        s.AddHostedService<SignalRClient>();
        return s;
    }
}
