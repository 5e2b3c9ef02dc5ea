/*
 * Draws an encoded image frame straight onto the Skia canvas inside an Avalonia custom draw
 * operation. Render leases the Skia canvas and decodes the frame bytes again on each call.
 * Landscape frames are stretched over Bounds, and square or portrait frames are fitted to the
 * height and centred.
 */
using Avalonia;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Rendering.SceneGraph;
using Avalonia.Skia;
using SkiaSharp;
using System;

namespace TortaDex.Helpers;

internal sealed class CustomDrawOp(Rect bounds, byte[] frame, Size imageSize) : ICustomDrawOperation
{
    private Rect bounds = bounds;
    private byte[] frame = frame;
    private Size imageSize = imageSize;

    public Rect Bounds { get; } = bounds;

    public void Render(ImmediateDrawingContext context)
    {
        var leaseFeature = context.PlatformImpl.GetFeature<ISkiaSharpApiLeaseFeature>();
        // Without the Skia lease feature, nothing is drawn for this call.
        if (leaseFeature == null)
            return;

        using var lease = leaseFeature.Lease();
        var canvas = lease.SkCanvas;

        using var bitmap = SKBitmap.Decode(frame);
        // A frame whose size is unknown (either side zero) or landscape is stretched to fill
        // Bounds; a square or portrait frame takes the else branch.
        if (imageSize.Width == 0 || imageSize.Height == 0 || imageSize.Width > imageSize.Height)
            canvas.DrawBitmap(bitmap, new SKRect((float)Bounds.X, (float)Bounds.Y, (float)Bounds.Right, (float)Bounds.Bottom));
        else
        {
            // The frame is scaled to the bounds' height, as the video is. Example: a 720x1280 frame
            // in 1920x1080 bounds gives ratio 0.84375, width 607.5, left edge 656.25: horizontally
            // centred.
            var ratio = bounds.Height / imageSize.Height;
            var width = (imageSize.Width) * ratio;
            var rem = bounds.Width - width;
            var left = (float)(rem / 2);
            var right = left + width;
            canvas.DrawBitmap(bitmap, new SKRect(left, 0, (float)right, (float)(bounds.Height)));
        }
    }

    // bug fix: https://github.com/AvaloniaUI/Avalonia/issues/18918
    public bool HitTest(Point p) => Bounds.Contains(p);

    public void Dispose()
    {
    }

    /// <summary>
    /// Uses reference equality, so two operations holding identical frames and bounds still compare
    /// unequal.
    /// </summary>
    public bool Equals(ICustomDrawOperation? other)
    {
        return this == other;
    }
}
