using User.Interfaces;
using User.Interfaces.Models;

namespace TortaDex.Tests;

public class PlaylistTests
{
    private static SPlaylistItem item(string id, int width = 1920, int height = 1080, bool disabled = false) =>
        new(id, id, id + ".jpg", 1, DateTime.UtcNow, 0, 25, 10, null, width, height, false, disabled, OverlayAnimate.None, null, null, null);

    [Fact]
    public async Task GetNext_skips_disabled_turned_and_missing_items_and_loops()
    {
        await using var app = TestApp.Start();
        var repository = app.Get<IPlaylistRepository>();
        var service = app.Get<IPlaylistService>();
        foreach (var id in new[] { "a.mp4", "b.mp4", "portrait.mp4", "d.mp4" })
            File.WriteAllText(Path.Combine(app.Videos, id), "");
        repository.Save(new SPlaylist([item("a.mp4"), item("b.mp4", disabled: true), item("portrait.mp4", 1080, 1920), item("missing.mp4"), item("d.mp4")], false, 100, null, PlayOrientation.Horizontal));

        Assert.Equal("a.mp4", service.GetNext(null)?.ID);
        Assert.Equal("d.mp4", service.GetNext("a.mp4")?.ID);
        Assert.Equal("a.mp4", service.GetNext("d.mp4")?.ID);

        repository.Save(repository.Load() with { LoopDisabled = true });
        Assert.Null(service.GetNext("d.mp4"));

        repository.Save(repository.Load() with { Orientation = PlayOrientation.Vertical });
        Assert.Equal("portrait.mp4", service.GetNext(null)?.ID);
    }

    [Fact]
    public async Task Repository_changes_state_and_settings_of_known_ids_only()
    {
        await using var app = TestApp.Start();
        var repository = app.Get<IPlaylistRepository>();
        repository.Save(new SPlaylist([item("a"), item("b"), item("c")], false, 100, null, PlayOrientation.Horizontal));

        repository.ChangeState(["b"]);
        Assert.Equal([true, false, true], repository.Load().Items.Select(p => p.Disabled));

        repository.ChangeSetting("a", new JPlaylistVideoSetting("o.png", OverlayAnimate.Forward));
        repository.ChangeSetting("c", new JPlaylistCameraSetting("k.png", null));
        var before = repository.Load();
        repository.ChangeSetting("unknown", new JPlaylistVideoSetting("x.png", OverlayAnimate.Full));
        repository.ChangeSetting("unknown", new JPlaylistCameraSetting("x.png", 3));

        var items = repository.Load().Items;
        Assert.Equal(("o.png", OverlayAnimate.Forward), (items[0].AttachedOverlayID, items[0].OverlayAnimation));
        Assert.Equal(("k.png", 0d), (items[2].AttachedOverlayID, items[2].Duration));
        Assert.Equal(before.Items, items);
    }

    [Fact]
    public async Task AddCamera_adds_a_stream_item()
    {
        await using var app = TestApp.Start();

        Assert.True(app.Get<IPlaylistService>().AddCamera("rtsp://camera/live", "Entrance", 2, new RTSPStreamInfo("live", "h264", 512, 1280, 720, true)).IsSuccess);

        var item = app.Get<IPlaylistRepository>().Load().Items.Single();
        Assert.Equal(("Entrance", true, "rtsp://camera/live", 2d, 1280, 720, 512d), (item.ID, item.IsCamera, item.CameraSettings, item.Duration, item.Width, item.Height, item.Bitrate));

        // The name is the item's ID, so a second camera under it is refused.
        Assert.True(app.Get<IPlaylistService>().AddCamera("rtsp://camera/back", "Entrance", 2, null!).IsFailure);
        Assert.Single(app.Get<IPlaylistRepository>().Load().Items);
    }
}
