using System.Net;
using System.Net.Http.Json;
using Microsoft.Extensions.DependencyInjection;
using TortaDex.Helpers;
using User.Interfaces;
using User.Interfaces.Models;
using User.Services.Helpers;

namespace TortaDex.Tests;

public class WebApiTests
{
    [Fact]
    public async Task Upload_probes_thumbnails_and_plays_the_first_video()
    {
        await using var app = TestApp.Start();

        var response = await app.Upload("api/files/upload", app.Clip(640, 360));
        response.EnsureSuccessStatusCode();
        var added = (await response.Content.ReadFromJsonAsync<JPlaylistAddItemModel[]>())!.Single();

        var item = (await app.Playlist()).Items.Single();
        Assert.Equal((added.ID, "clip.mp4", 640, 360), (item.ID, item.FileName, item.Width, item.Height));
        Assert.InRange(item.Duration, 2.4, 2.6);
        Assert.True(File.Exists(Path.Combine(app.Videos, item.Thumbnail!)));
        Assert.Equal([$"play {added.ID} "], app.Host.Calls);

        // A second upload doesn't take over the screen.
        (await app.Upload("api/files/upload", app.Clip(320, 240, "second.mp4"))).EnsureSuccessStatusCode();
        Assert.Single(app.Host.Calls);

        var text = Path.Combine(app.Root, "notes.mp4");
        File.WriteAllText(text, "not a video");
        Assert.Equal(HttpStatusCode.BadRequest, (await app.Upload("api/files/upload", text)).StatusCode);
    }

    [Fact]
    public async Task Files_are_served_from_the_video_folder_only()
    {
        await using var app = TestApp.Start();
        File.WriteAllText(Path.Combine(app.Videos, "a.mp4"), "data");
        
        Assert.Equal("data", await app.Client.GetStringAsync("/files/a.mp4"));
        // Sent as is: a client would resolve the dot segment before sending.
        var parent = await app.Server.SendAsync(c => c.Request.Path = "/files/..");
        Assert.Equal(404, parent.Response.StatusCode);
    }

    [Fact]
    public async Task Playlist_settings_state_and_item_settings_change_the_playlist()
    {
        await using var app = TestApp.Start();
        (await app.Upload("api/files/upload", app.Clip(640, 360, "a.mp4"), app.Clip(640, 360, "b.mp4"))).EnsureSuccessStatusCode();
        var ids = (await app.Playlist()).Items.Select(p => p.ID).ToArray();

        Assert.Equal(ids[1], (await app.Client.GetFromJsonAsync<JGetNextItemModel>($"api/playlist/next/{ids[0]}"))!.NextID);
        Assert.Equal(ids[0], (await app.Client.GetFromJsonAsync<JGetNextItemModel>("api/playlist/next"))!.NextID);

        (await app.Client.PostAsJsonAsync("api/playlist/settings", new JChangeSettingsModel(true, PlayOrientation.Vertical))).EnsureSuccessStatusCode();
        (await app.Client.PostAsJsonAsync("api/playlist/changeState", new JChangeStateModel([ids[1]]))).EnsureSuccessStatusCode();
        (await app.Client.PostAsJsonAsync($"api/playlist/settings/video?id={ids[0]}", new JPlaylistVideoSetting("o.png", OverlayAnimate.ForwardBackward))).EnsureSuccessStatusCode();
        (await app.Client.PostAsJsonAsync($"api/playlist/settings/camera?id={ids[1]}", new JPlaylistCameraSetting("c.png", 5))).EnsureSuccessStatusCode();

        var playlist = await app.Playlist();
        Assert.Equal((true, PlayOrientation.Vertical), (playlist.LoopDisabled, playlist.Orientation));
        Assert.Equal((true, "o.png", OverlayAnimate.ForwardBackward), (playlist.Items[0].Disabled, playlist.Items[0].AttachedOverlayID, playlist.Items[0].OverlayAnimation));
        Assert.Equal((false, "c.png", 5d), (playlist.Items[1].Disabled, playlist.Items[1].AttachedOverlayID, playlist.Items[1].Duration));
        // Horizontal clips don't play in a vertical playlist.
        Assert.Null((await app.Client.GetFromJsonAsync<JGetNextItemModel>($"api/playlist/next/{ids[0]}"))!.NextID);
    }

    [Fact]
    public async Task Overlays_are_uploaded_animated_listed_and_removed()
    {
        await using var app = TestApp.Start();
        (await app.Upload("api/overlays/upload", app.Ffmpeg("logo.png", "-f lavfi -i color=red:s=400x100 -frames:v 1"))).EnsureSuccessStatusCode();
        (await app.Upload("api/overlays/upload", app.Ffmpeg("anim.gif", "-f lavfi -i testsrc=s=64x48:d=0.5:r=10"))).EnsureSuccessStatusCode();

        var overlays = (await app.Client.GetFromJsonAsync<JOverlaysModel>("api/overlays"))!.Items;
        var image = overlays.Single(p => p.Type == OverlayType.Image);
        var gif = overlays.Single(p => p.Type == OverlayType.Video);
        Assert.Equal(("logo.png", 400, 100), (image.FileName, image.Width, image.Height));
        Assert.True(File.Exists(Path.Combine(app.Overlays, image.Thumbnail)));
        Assert.True(File.Exists(Path.Combine(app.Overlays, gif.Thumbnail)));

        // The overlay window steps through the frames the upload wrote.
        var store = new PNGStore(Path.Combine(app.Overlays, gif.ID));
        Assert.Equal(10, store.FrameRate);
        Assert.Null(store.CurrentFrame);
        var forward = 0;
        while (store.MoveToNextFrame()) forward++;
        var last = store.CurrentFrame;
        var back = 0;
        while (store.MoveToPrevFrame()) back++;
        Assert.Equal((5, 4), (forward, back));
        Assert.NotEqual(last, store.CurrentFrame);

        (await app.Client.DeleteAsync($"api/overlays/{image.ID}")).EnsureSuccessStatusCode();
        Assert.False(File.Exists(Path.Combine(app.Overlays, image.ID)));
        Assert.Equal([gif.ID], (await app.Client.GetFromJsonAsync<JOverlaysModel>("api/overlays"))!.Items.Select(p => p.ID));

        (await app.Client.PostAsync("api/overlays/add-predefined", null)).EnsureSuccessStatusCode();
        var predefined = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "predefined-overlays")).Select(Path.GetFileName);
        Assert.Equivalent(predefined, (await app.Client.GetFromJsonAsync<JOverlaysModel>("api/overlays"))!.Items.Skip(1).Select(p => p.FileName));
    }

    [Fact]
    public async Task Links_are_added_only_from_youtu_be()
    {
        await using var app = TestApp.Start();

        (await app.Client.PostAsJsonAsync("api/files/addlink", new { Link = "https://youtu.be/abc123?si=x" })).EnsureSuccessStatusCode();
        var item = (await app.Playlist()).Items.Single();
        Assert.Equal(("https://youtu.be/abc123?si=x", "https://img.youtube.com/vi/abc123/maxresdefault.jpg"), (item.ID, item.Thumbnail));

        Assert.Equal(HttpStatusCode.BadRequest, (await app.Client.PostAsJsonAsync("api/files/addlink", new { Link = "https://example.com/v.mp4" })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await app.Client.PostAsJsonAsync("api/files/upload/url/cancel", new JDownloadItem("https://youtu.be/none", null))).StatusCode);
    }

    /// <summary>
    /// A hub that fails every message.
    /// </summary>
    private sealed class FailingHub : IHubRepository
    {
        public Task CopyProgress(JExternalStorageItemCopyWrapper m) => throw new HttpRequestException();
        public Task CopyError(JExternalStorageItemCopyWrapper m, string error) => throw new HttpRequestException();
        public Task CopyCompleted(JExternalStorageItemCopyWrapper m) => throw new HttpRequestException();
        public Task DownloadProgress(JDownloadItem m) => throw new HttpRequestException();
        public Task DownloadError(JDownloadItem m, string error) => throw new HttpRequestException();
        public Task DownloadCompleted(JDownloadItem m) => throw new HttpRequestException();
    }

    [Fact]
    public async Task A_failed_download_leaves_the_queue_running()
    {
        await using var app = TestApp.Start(s => s.AddSingleton<IHubRepository, FailingHub>());

        foreach (var url in new[] { "https://youtu.be/first", "https://youtu.be/second" })
        {
            (await app.Client.PostAsJsonAsync("api/files/upload/url", new JDownloadItem(url, null))).EnsureSuccessStatusCode();
            await TestApp.Until(() => app.Get<YTQueueDownloader>().GetInProgress().Length == 0);
        }
    }

    [Fact]
    public async Task Start_page_and_player_page_are_served()
    {
        await using var app = TestApp.Start();

        var index = await app.Client.GetStringAsync("/");
        Assert.Contains("<title>GardeRia</title>", index);
        Assert.Contains("action=\"api/files/upload\"", index);
        Assert.Contains("invokeCSharpAction", await app.Client.GetStringAsync("/youtube.html"));
    }
}
