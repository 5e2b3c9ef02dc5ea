// Stand-in for the central server, which commands devices and is not rebuilt here. It serves one
// library folder (videos/ and overlays/) to every device, as the folder is at each request, and
// tells the connected devices when it changes:
//   GET /api/device/playlist   the device's DPlaylist; State NoLibrary while the folder is missing
//   GET /files/<UID><ext>      a library video; an overlay is served at its bare /files/<UID>, as
//                              the device looks it up; <UID>.jpg and <UID>.thumb.png are thumbnails
//   /hubs/device               SignalR hub that sends "deviceLibraryChanged"
// A video's overlay is the one in overlays/ with the same base name (videos/lobby.mp4, overlays/lobby.gif).
// dotnet run --project stubs/CentralServer -- --urls http://127.0.0.1:5080 --library DIR
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Common;
using Microsoft.AspNetCore.SignalR;
using User.Interfaces.Models;
using User.Services.Services;

var builder = WebApplication.CreateBuilder(args);
// Devices send a keep-alive every 30 seconds.
builder.Services.AddSignalR(o => o.ClientTimeoutInterval = TimeSpan.FromSeconds(60));
var app = builder.Build();
var library = Path.GetFullPath(app.Configuration["library"] ?? "library");

// A file's UID is derived from its place in the library, so it stays the same between requests.
Guid uid(string path) => new(MD5.HashData(Encoding.UTF8.GetBytes(Path.GetRelativePath(library, path))));
FileInfo[] files(string folder) => Directory.Exists(Path.Combine(library, folder)) ? new DirectoryInfo(Path.Combine(library, folder)).GetFiles() : [];

app.MapGet("/api/device/playlist", (HttpRequest request) =>
{
    var url = $"{request.Scheme}://{request.Host}/files/";
    var overlays = files("overlays");
    return new DPlaylist(
        uid(library),
        files("videos").Select(f =>
        {
            var (width, height, duration) = probe(f.FullName);
            return new DVideoItem(uid(f.FullName), f.CreationTimeUtc, f.Name, $"{url}{uid(f.FullName)}{f.Extension}", $"{url}{uid(f.FullName)}.jpg",
                new DVideoItemProperties(f.Length, (int)duration, width, height, "", "", 0, 0),
                overlays.Where(o => Path.GetFileNameWithoutExtension(o.Name) == Path.GetFileNameWithoutExtension(f.Name)).Select(o => (Guid?)uid(o.FullName)).FirstOrDefault());
        }).ToArray(),
        overlays.Select(f =>
        {
            var (width, height, _) = probe(f.FullName);
            return new DOverlayItem(uid(f.FullName), f.CreationTimeUtc, f.Name, $"{url}{uid(f.FullName)}", $"{url}{uid(f.FullName)}.thumb.png",
                new DOverlayProperties(f.Length, width, height), Consts.SUPPORTED_VIDEO_EXTENSIONS.Contains(f.Extension.ToLowerInvariant()) ? OverlayType.Video : OverlayType.Image);
        }).ToArray(),
        Directory.Exists(library) ? DPlaylistState.OK : DPlaylistState.NoLibrary);
});

app.MapGet("/files/{name}", (string name) =>
{
    foreach (var f in files("videos").Concat(files("overlays")))
    {
        var id = uid(f.FullName).ToString();
        if (name == id + (f.Directory!.Name == "overlays" ? "" : f.Extension)) return Results.File(f.FullName);
        if (name == id + ".jpg") return Results.File(thumbnail(f.FullName, "mjpeg"), "image/jpeg");
        if (name == id + ".thumb.png") return Results.File(thumbnail(f.FullName, "png"), "image/png");
    }

    return Results.NotFound();
});

app.MapHub<DeviceHub>("/hubs/device");

// Changes come in bursts while a file is written: devices are told once the folder is quiet for a second.
var hub = app.Services.GetRequiredService<IHubContext<DeviceHub>>();
var quiet = new Timer(_ => hub.Clients.All.SendAsync("deviceLibraryChanged"));
void changed(params string[] paths)
{
    if (paths.Any(p => p == library || p.StartsWith(library + Path.DirectorySeparatorChar))) quiet.Change(1000, Timeout.Infinite);
}
using var watcher = new FileSystemWatcher(Path.GetDirectoryName(library)!) { IncludeSubdirectories = true };
watcher.Created += (_, e) => changed(e.FullPath);
watcher.Changed += (_, e) => changed(e.FullPath);
watcher.Deleted += (_, e) => changed(e.FullPath);
watcher.Renamed += (_, e) => changed(e.FullPath, e.OldFullPath);
watcher.EnableRaisingEvents = true;

app.Run();

// Width, height and duration as ffprobe reads them; zero where it can't.
static (int, int, double) probe(string path)
{
    try
    {
        using var json = JsonDocument.Parse(run("ffprobe", "-v", "quiet", "-print_format", "json", "-show_streams", "-show_format", path));
        var stream = json.RootElement.GetProperty("streams")[0];
        var format = json.RootElement.GetProperty("format");
        return (stream.GetProperty("width").GetInt32(), stream.GetProperty("height").GetInt32(),
            format.TryGetProperty("duration", out var duration) ? double.Parse(duration.GetString()!, System.Globalization.CultureInfo.InvariantCulture) : 0);
    }
    catch (Exception)
    {
        return (0, 0, 0);
    }
}

static byte[] thumbnail(string path, string codec) =>
    run("ffmpeg", "-v", "error", "-i", path, "-frames:v", "1", "-vf", "scale=320:-2", "-f", "image2pipe", "-c:v", codec, "-");

static byte[] run(string program, params string[] args)
{
    var psi = new ProcessStartInfo(program) { RedirectStandardOutput = true };
    foreach (var arg in args) psi.ArgumentList.Add(arg);
    using var process = Process.Start(psi)!;
    using var output = new MemoryStream();
    process.StandardOutput.BaseStream.CopyTo(output);
    process.WaitForExit();
    return output.ToArray();
}

sealed class DeviceHub : Hub;
