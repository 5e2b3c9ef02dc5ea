using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Common;
using Google.Apis.YouTube.v3;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using User.Interfaces;
using User.Services;
using User.Services.Helpers;

namespace WebHost;

public sealed class Startup(IConfiguration configuration)
{
    public void ConfigureServices(IServiceCollection services)
    {
        services.AddSingleton(configuration.Get<ConfigGeneral>()!);
        services.AddControllers();
        services.AddSignalR();
        services.AddCommonServices();
        services.AddUserServices();
        services.AddSingleton<YouTubeService>();
        services.AddSingleton<YTQueueDownloader>();
        services.AddSingleton<ScannerService>();
        // The main window exists only once Avalonia has started, after the web host.
        services.AddSingleton(_ => (IMainWindowHost)((IClassicDesktopStyleApplicationLifetime)Application.Current!.ApplicationLifetime!).MainWindow!);
    }

    public void Configure(IApplicationBuilder app)
    {
        app.UseStaticFiles();
        app.UseRouting();
        app.UseEndpoints(endpoints =>
        {
            endpoints.MapControllers();
            endpoints.MapControllerRoute("default", "{controller=Home}/{action=Index}");
            endpoints.MapHub<HubOnline>("/hub");
        });
    }
}
