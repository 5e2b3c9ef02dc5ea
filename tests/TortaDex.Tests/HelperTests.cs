using System.Diagnostics;
using System.Drawing;
using Microsoft.Extensions.Logging.Abstractions;
using SkiaSharp;
using User.Services.Helpers;

namespace TortaDex.Tests;

public class HelperTests
{
    [Fact]
    public async Task Parse_reads_a_real_probe_and_rejects_missing_or_bad_values()
    {
        await using var app = TestApp.Start();
        var clip = app.Clip(320, 240);
        using var probe = Process.Start(new ProcessStartInfo("ffprobe", $"-v quiet -print_format json -show_format -show_streams \"{clip}\"") { RedirectStandardOutput = true })!;
        var json = probe.StandardOutput.ReadToEnd();
        var reader = app.Get<VideoInfoReader>();

        var info = reader.Parse(json).Value;
        Assert.Equal((320, 240, "h264", "yuv420p", 25d), (info.Width, info.Height, info.Codec, info.PixelFormat, info.FrameRate));

        Assert.Equal("Invalid file: missing video stream info", reader.Parse(json.Replace("\"pix_fmt\"", "\"other\"")).Error);
        Assert.StartsWith("Invalid file: invalid frame rate info", reader.Parse(json.Replace("\"25/1\"", "\"25/0\"")).Error);
    }

    [Theory]
    [InlineData(2000, 1000, 320, 160)]
    [InlineData(1000, 2000, 160, 320)]
    public void ResizeImageIfRequired_shrinks_to_the_thumbnail_width(int width, int height, int newWidth, int newHeight)
    {
        var png = image(width, height);
        using var thumb = SKBitmap.Decode(png.ResizeImageIfRequired(new Size(320, 240), NullLogger.Instance));
        Assert.Equal((newWidth, newHeight), (thumb.Width, thumb.Height));
    }

    [Fact]
    public void ResizeImageIfRequired_keeps_small_images_and_rejects_undecodable_bytes()
    {
        var png = image(100, 50);
        Assert.Same(png, png.ResizeImageIfRequired(new Size(320, 240), NullLogger.Instance));
        Assert.Null(new byte[] { 1, 2, 3 }.ResizeImageIfRequired(new Size(320, 240), NullLogger.Instance));
    }

    private static byte[] image(int width, int height)
    {
        using var bitmap = new SKBitmap(width, height);
        return bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray();
    }
}
