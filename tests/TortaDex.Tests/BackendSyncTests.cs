using System.Net;
using System.Net.Http.Json;
using Microsoft.Extensions.DependencyInjection;
using User.Interfaces;
using User.Interfaces.Models;
using User.Services.Services;

namespace TortaDex.Tests;

public class BackendSyncTests
{
    private static readonly Guid library = Guid.NewGuid(), first = Guid.NewGuid(), second = Guid.NewGuid(), overlay = Guid.NewGuid(), animation = Guid.NewGuid();

    /// <summary>
    /// Stands in for the central server: the device's playlist, then the files it names.
    /// </summary>
    private sealed class Server : HttpMessageHandler
    {
        public DPlaylist Playlist = new(library,
            [video(first), video(second)],
            [new DOverlayItem(overlay, DateTime.UtcNow, "logo.png", $"http://server/files/{overlay}.png", $"http://server/files/{overlay}.thumb.png", new DOverlayProperties(3, 40, 30), OverlayType.Image)],
            DPlaylistState.OK);

        /// <summary>
        /// What every file request answers, but for a path the server doesn't have.
        /// </summary>
        public byte[] Content = [1, 2, 3];
        public string? Missing;

        private static DVideoItem video(Guid uid) =>
            new(uid, DateTime.UtcNow, $"{uid}.name.mp4", $"http://server/files/{uid}.mp4", $"http://server/files/{uid}.jpg", new DVideoItemProperties(3, 10, 640, 360, "h264", "yuv420p", 25, 1000), null);

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Task.FromResult(request.RequestUri!.AbsolutePath == "/api/device/playlist"
                ? new HttpResponseMessage(HttpStatusCode.OK) { Content = JsonContent.Create(Playlist) }
                : request.RequestUri.AbsolutePath == Missing
                ? new HttpResponseMessage(HttpStatusCode.NotFound)
                : new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(Content) });
    }

    private static async Task<(TestApp, Server, string)> start()
    {
        var server = new Server();
        var app = TestApp.Start(s =>
        {
            s.AddHttpClient<BackendClient>().ConfigurePrimaryHttpMessageHandler(() => server);
            s.AddHttpClient<BackendSyncClient>().ConfigurePrimaryHttpMessageHandler(() => server);
        });
        (await app.Upload("api/files/upload", app.Clip(320, 240, "local.mp4"))).EnsureSuccessStatusCode();
        return (app, server, (await app.Playlist()).Items.Single().ID);
    }

    [Fact]
    public async Task Library_videos_and_overlays_are_added_and_removed_with_their_files()
    {
        var (app, server, local) = await start();
        await using var _ = app;
        // An animated overlay, served at its bare UID as the device looks it up, attached to the first video.
        server.Content = File.ReadAllBytes(app.Ffmpeg("anim.gif", "-f lavfi -i testsrc=s=40x30:d=0.5:r=10"));
        server.Playlist = server.Playlist with {
            Videos = [server.Playlist.Videos[0] with { OverlayUID = animation }, server.Playlist.Videos[1]],
            Overlays = [.. server.Playlist.Overlays, new DOverlayItem(animation, DateTime.UtcNow, "anim.gif", $"http://server/files/{animation}", $"http://server/files/{animation}.thumb.png", new DOverlayProperties(3, 40, 30), OverlayType.Video)] };

        Assert.True((await app.Get<BackendSyncClient>().Process(CancellationToken.None)).IsSuccess);

        var playlist = app.Get<IPlaylistRepository>().Load();
        Assert.Equal(library, playlist.LibraryUID);
        Assert.Equal([local, $"{first}.mp4", $"{second}.mp4"], playlist.Items.Select(p => p.ID));
        Assert.Equal(new SItemRemote(second, library), playlist.Items[2].Remote);
        Assert.Equal($"{second}.jpg", playlist.Items[2].Thumbnail);
        var overlays = app.Get<IOverlaysRepository>().Load();
        Assert.Equal((library, $"{overlay}.png", new SItemRemote(overlay, library)), (overlays.LibraryUID, overlays.Items[0].ID, overlays.Items[0].Remote));
        Assert.True(File.Exists(Path.Combine(app.Overlays, $"{overlay}.thumb.png")));
        Assert.Equal(overlays.Items[1].ID, playlist.Items[1].AttachedOverlayID);
        Assert.True(File.Exists(Path.Combine(app.Overlays, $"{overlays.Items[1].ID}.pngz")));

        server.Playlist = server.Playlist with { Videos = server.Playlist.Videos[..1] };
        Assert.True((await app.Get<BackendSyncClient>().Process(CancellationToken.None)).IsSuccess);

        Assert.Equal([local, $"{first}.mp4"], app.Get<IPlaylistRepository>().Load().Items.Select(p => p.ID));
        Assert.Empty(Directory.GetFiles(app.Videos, $"{second}.*"));
        Assert.Equal(2, Directory.GetFiles(app.Videos, $"{first}.*").Length);
    }

    [Fact]
    public async Task A_detached_device_drops_the_library_and_keeps_its_own_items()
    {
        var (app, server, local) = await start();
        await using var _ = app;
        // Before the device has an overlays folder.
        Directory.Delete(app.Overlays);
        server.Playlist = server.Playlist with { State = DPlaylistState.NoLibrary };
        Assert.True((await app.Get<BackendSyncClient>().Process(CancellationToken.None)).IsSuccess);

        // A thumbnail the server fails to give skips only that thumbnail.
        server.Missing = $"/files/{second}.jpg";
        server.Playlist = server.Playlist with { State = DPlaylistState.OK };
        Assert.True((await app.Get<BackendSyncClient>().Process(CancellationToken.None)).IsSuccess);
        Assert.Equal([null, $"{first}.jpg", null], app.Get<IPlaylistRepository>().Load().Items.Select(p => p.Remote is null ? null : p.Thumbnail));

        server.Playlist = server.Playlist with { State = DPlaylistState.Detached };
        Assert.True((await app.Get<BackendSyncClient>().Process(CancellationToken.None)).IsSuccess);

        var playlist = app.Get<IPlaylistRepository>().Load();
        Assert.Null(playlist.LibraryUID);
        Assert.Equal([local], playlist.Items.Select(p => p.ID));
        Assert.Empty(app.Get<IOverlaysRepository>().Load().Items);
        Assert.False(File.Exists(Path.Combine(app.Videos, $"{first}.mp4")));
        Assert.Empty(Directory.GetFiles(app.Overlays));
    }
}
