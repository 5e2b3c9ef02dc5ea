using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using User.Interfaces.Models;

namespace TortaDex.Tests;

public class ExternalStorageTests
{
    [Fact]
    public async Task A_listed_clip_is_copied_into_the_playlist()
    {
        await using var app = TestApp.Start();
        File.Move(app.Clip(640, 360), Path.Combine(app.Storage, "clip.mp4"));

        var storage = (await app.Client.GetFromJsonAsync<JExternalStorages>("api/externalstorage"))!.Storages.Single();
        var file = storage.Items.Single();
        Assert.Equal((app.Storage, "clip.mp4", null), (storage.Name, file.FileName, file.Progress));

        (await app.Client.PostAsJsonAsync("api/externalstorage/copy", new JExternalStorageItemCopyCommand(storage.Name, file.FileName, file.Length))).EnsureSuccessStatusCode();

        await TestApp.Until(() => app.Playlist().Result.Items.Length == 1);
        var item = (await app.Playlist()).Items.Single();
        Assert.Equal(("clip.mp4", 640, 360, file.Length), (item.FileName, item.Width, item.Height, item.Length));
        Assert.True(File.Exists(Path.Combine(app.Storage, "clip.mp4")));
    }

    [Fact]
    public async Task Copies_are_refused_twice_or_from_elsewhere_and_a_cancelled_one_leaves_no_file()
    {
        await using var app = TestApp.Start();
        // A pipe holds the copy open until the test writes into it.
        var pipe = Path.Combine(app.Storage, "live.mp4");
        Process.Start("mkfifo", $"\"{pipe}\"").WaitForExit();
        var copy = new JExternalStorageItemCopyCommand(app.Storage, "live.mp4", 0);

        (await app.Client.PostAsJsonAsync("api/externalstorage/copy", copy)).EnsureSuccessStatusCode();
        Assert.Equal(HttpStatusCode.BadRequest, (await app.Client.PostAsJsonAsync("api/externalstorage/copy", copy)).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await app.Client.PostAsJsonAsync("api/externalstorage/copy", copy with { ES = app.Root })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await app.Client.PostAsJsonAsync("api/externalstorage/cancel", copy with { FileName = "other.mp4" })).StatusCode);
        Assert.Equal(0, (await app.Client.GetFromJsonAsync<JExternalStorages>("api/externalstorage"))!.Storages.Single().Items.Single().Progress);

        (await app.Client.PostAsJsonAsync("api/externalstorage/cancel", copy)).EnsureSuccessStatusCode();
        try
        {
            await File.WriteAllBytesAsync(pipe, new byte[4096]);
        }
        catch (IOException)
        {
            // The copy may stop reading before all is written.
        }

        await TestApp.Until(() => app.Client.GetFromJsonAsync<JExternalStorages>("api/externalstorage").Result!.Storages.Single().Items.Single().Progress == null);
        Assert.Empty(Directory.GetFiles(app.Videos));
        Assert.Equal(HttpStatusCode.BadRequest, (await app.Client.PostAsJsonAsync("api/externalstorage/cancel", copy)).StatusCode);
    }
}
