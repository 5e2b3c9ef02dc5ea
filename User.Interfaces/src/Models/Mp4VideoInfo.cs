/*
 * Immutable record of an MP4 video stream's properties, with a one-line text summary.
 */
namespace User.Interfaces.Models;

public sealed record Mp4VideoInfo(
    TimeSpan Duration,
    int Width,
    int Height,
    string Codec,
    string PixelFormat,
    double FrameRate,
    int BitRate
)
{
    /// <summary>
    /// Frame rate prints two decimals and duration one, so 90.27 s becomes 90.3 s.
    /// </summary>
    public override string ToString() =>
        $"{Width}x{Height}, {Codec} / {PixelFormat}, {FrameRate:F2} fps, {BitRate} Kbps, Duration={Duration.TotalSeconds:F1} s";
}
