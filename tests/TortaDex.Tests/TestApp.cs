using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.Http.Json;
using Avalonia.Input;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using User.Interfaces;
using User.Interfaces.Models;
using WebHost;

namespace TortaDex.Tests;

/// <summary>
/// Stands where the main window would: records what the services ask it to do.
/// </summary>
public sealed class RecordingHost : IMainWindowHost
{
    public readonly ConcurrentQueue<string> Calls = new();

    public void SetPause(SPlaylistItem item) => Calls.Enqueue($"pause {item.ID}");
    public void SetPlay(SPlaylistItem item, int? position) => Calls.Enqueue($"play {item.ID} {position}");
    public void SetClear() => Calls.Enqueue("clear");
    public void ExecutePointerPressed(PointerPressedEventArgs e) { }
}

/// <summary>
/// The app's web host through its own Startup, on a test server, with its folders in a temporary
/// directory and the main window replaced by a RecordingHost.
/// </summary>
public sealed class TestApp : IAsyncDisposable
{
    public readonly string Root = Directory.CreateTempSubdirectory("tortadex-").FullName;
    public readonly RecordingHost Host = new();
    private readonly IHost host;

    public string Videos => Path.Combine(Root, "videos");
    public string Overlays => Path.Combine(Videos, "overlays");
    public string Storage => Path.Combine(Root, "usb");
    public HttpClient Client { get; }
    public TestServer Server => host.GetTestServer();

    private TestApp(Action<IServiceCollection>? services)
    {
        // Quartz logs through one static provider, which would outlive the last test's host.
        Quartz.Logging.LogProvider.SetCurrentLogProvider(null);
        Directory.CreateDirectory(Overlays);
        Directory.CreateDirectory(Storage);
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["VideoLocation"] = Videos,
            ["PlaylistPath"] = Path.Combine(Root, "playlist"),
            ["ExternalStorages:0"] = Storage,
            // Nothing listens there: the central server link keeps retrying in the background.
            ["ServerUrl"] = "http://127.0.0.1:9",
        }).Build();
        host = new HostBuilder()
            .UseContentRoot(AppContext.BaseDirectory)
            .ConfigureWebHost(w => w
                .UseTestServer()
                .UseConfiguration(configuration)
                .UseStartup(_ => new Startup(configuration))
                // Controllers are found in the application's assembly, as when the app runs.
                .UseSetting(WebHostDefaults.ApplicationKey, typeof(Startup).Assembly.GetName().Name)
                .ConfigureTestServices(s =>
                {
                    s.AddSingleton<IMainWindowHost>(Host);
                    services?.Invoke(s);
                }))
            .Build();
        host.Start();
        Client = host.GetTestClient();
    }

    public static TestApp Start(Action<IServiceCollection>? services = null) => new(services);

    public T Get<T>() where T : notnull => host.Services.GetRequiredService<T>();

    public async Task<JPlaylistModel> Playlist() => (await Client.GetFromJsonAsync<JPlaylistModel>("api/playlist"))!;

    /// <summary>
    /// Uploads files through the phone's form field; answers the response.
    /// </summary>
    public async Task<HttpResponseMessage> Upload(string url, params string[] files)
    {
        var form = new MultipartFormDataContent();
        foreach (var file in files)
            form.Add(new ByteArrayContent(File.ReadAllBytes(file)), "files", Path.GetFileName(file));
        return await Client.PostAsync(url, form);
    }

    /// <summary>
    /// A test clip made by ffmpeg: 2.5 s at 25 fps.
    /// </summary>
    public string Clip(int width, int height, string name = "clip.mp4") =>
        Ffmpeg(name, $"-f lavfi -i testsrc=s={width}x{height}:d=2.5:r=25 -pix_fmt yuv420p");

    /// <summary>
    /// A file made by ffmpeg from its lavfi input arguments, e.g. an image or a GIF.
    /// </summary>
    public string Ffmpeg(string name, string args)
    {
        var file = Path.Combine(Root, name);
        using var process = Process.Start("ffmpeg", $"-v error -y {args} \"{file}\"");
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
        return file;
    }

    /// <summary>
    /// Waits until the condition holds, for things the app does in the background.
    /// </summary>
    public static async Task Until(Func<bool> condition)
    {
        for (var i = 0; i < 200 && !condition(); i++) await Task.Delay(50);
        Assert.True(condition());
    }

    public async ValueTask DisposeAsync()
    {
        await host.StopAsync();
        host.Dispose();
        Directory.Delete(Root, true);
    }
}
