using System.Net;
using System.Net.Http.Json;
using Common;
using User.Interfaces;

namespace TortaDex.Tests;

public class ControlTests
{
    [Fact]
    public async Task Play_and_pause_reach_the_host_with_the_item()
    {
        await using var app = TestApp.Start();
        (await app.Upload("api/files/upload", app.Clip(320, 240))).EnsureSuccessStatusCode();
        var id = (await app.Playlist()).Items.Single().ID;

        (await app.Client.PostAsJsonAsync("api/control/pause", new { ID = id })).EnsureSuccessStatusCode();
        (await app.Client.PostAsJsonAsync("api/control/play", new { ID = id, Position = 30 })).EnsureSuccessStatusCode();
        Assert.Equal([$"play {id} ", $"pause {id}", $"play {id} 30"], app.Host.Calls);

        Assert.Equal(HttpStatusCode.BadRequest, (await app.Client.PostAsJsonAsync("api/control/play", new { ID = "unknown.mp4" })).StatusCode);
        Assert.Equal(3, app.Host.Calls.Count);
    }

    [Fact]
    public async Task Delete_plays_the_next_item_or_clears_the_screen()
    {
        await using var app = TestApp.Start();
        (await app.Upload("api/files/upload", app.Clip(320, 240, "a.mp4"), app.Clip(320, 240, "b.mp4"), app.Clip(320, 240, "c.mp4"))).EnsureSuccessStatusCode();
        var ids = (await app.Playlist()).Items.Select(p => p.ID).ToArray();
        // As the main window reports each second what it plays.
        void onScreen(string id) => app.Get<IScreenStateRepository>().ChangeState(new ScreenChangeStateMessage(id, true, 1, 2.5));

        // An item that is not on screen goes without touching playback.
        onScreen(ids[0]);
        (await app.Client.DeleteAsync($"api/playlist?id={ids[1]}")).EnsureSuccessStatusCode();
        (await app.Client.DeleteAsync($"api/playlist?id={ids[0]}")).EnsureSuccessStatusCode();
        Assert.False(File.Exists(Path.Combine(app.Videos, ids[0])));
        onScreen(ids[2]);
        (await app.Client.DeleteAsync($"api/playlist?id={ids[2]}")).EnsureSuccessStatusCode();

        Assert.Equal([$"play {ids[0]} ", $"play {ids[2]} ", "clear"], app.Host.Calls);
        Assert.Empty((await app.Playlist()).Items);
    }
}
