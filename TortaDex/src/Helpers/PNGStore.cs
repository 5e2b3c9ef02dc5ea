using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using Common;

namespace TortaDex.Helpers;

/// <summary>
/// The frames of an animated overlay, from the archive GIF2PNGConverter writes beside it: the PNG
/// frames in name order and a json file with the frame rate. No frame is current until the first
/// MoveToNextFrame.
/// </summary>
public sealed class PNGStore
{
    private readonly byte[][] frames;
    private int index = -1;

    private sealed record ArchiveMetadata(int width, int height, int frameRate);

    public PNGStore(string overlayPath)
    {
        using var archive = ZipFile.OpenRead(Path.ChangeExtension(overlayPath, Consts.PNGZ_EXT));
        frames = archive.Entries.Where(p => p.Name.EndsWith(".png")).OrderBy(p => p.Name).Select(read).ToArray();
        var meta = JsonSerializer.Deserialize<ArchiveMetadata>(read(archive.Entries.First(p => p.Name.EndsWith(".json"))));
        FrameRate = meta!.frameRate;
    }

    public int FrameRate { get; }

    public byte[]? CurrentFrame => index >= 0 && index < frames.Length ? frames[index] : null;

    public bool MoveToNextFrame()
    {
        if (index + 1 >= frames.Length) return false;
        index++;
        return true;
    }

    public bool MoveToPrevFrame()
    {
        if (index <= 0) return false;
        index--;
        return true;
    }

    private static byte[] read(ZipArchiveEntry entry)
    {
        using var stream = entry.Open();
        using var ms = new MemoryStream();
        stream.CopyTo(ms);
        return ms.ToArray();
    }
}
