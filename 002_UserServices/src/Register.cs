using Microsoft.Extensions.DependencyInjection;
using User.Interfaces;
using User.Services.Helpers;
using User.Services.Repositories;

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
        s.AddSingleton<VideoInfoReader>();
        s.AddSingleton<GIF2PNGConverter>();

        return s;
    }
}
