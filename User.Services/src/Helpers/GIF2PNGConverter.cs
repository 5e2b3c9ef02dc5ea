/*
 * Turns an animated GIF into a zip archive that holds one PNG per frame and a JSON file with
 * width, height and frame rate. SkiaSharp reads the GIF's size and frame durations. The ffmpeg.exe
 * found under Consts.Location then writes the frames into a new temp folder, optionally rotated.
 * The whole folder is zipped to the target path. The temp folder is deleted on the way out, and
 * errors raised while running ffmpeg or zipping come back as a failed Result.
 */
using System.Diagnostics;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using SkiaSharp;
using CSharpFunctionalExtensions;
using Common;
using Shared;

namespace User.Services.Helpers;

public class GIF2PNGConverter (ILogger<GIF2PNGConverter> logger)
{
    /// <summary>
    /// The lower-case parameter names become the JSON keys in the metadata file stored beside the
    /// frames.
    /// </summary>
    private sealed record ArchiveMetadata (int width, int height, int frameRate);

    public Result Convert (string gifFileName, string targetFileName, GIF2PNGRotate? rotate = null)
    {
        string ffmpeg           = Path.Combine (Consts.Location, "ffmpeg.exe");
        logger.LogInformation ($"[{gifFileName}] Converting GIF to PNG: {targetFileName}");

        int width, height;
        int totalLength = 0;
        int frameCount;

        using (FileStream fs = new (gifFileName, FileMode.Open, FileAccess.Read))
        using (SKCodec codec = SKCodec.Create (fs))
        {
            width = codec.Info.Width;
            height = codec.Info.Height;
            frameCount = codec.FrameCount;
            for (int i = 0; i < codec.FrameCount; i++)
                totalLength += codec.FrameInfo [i].Duration;
        }

        // The average frame rate comes from the total duration. For example, 10 frames totalling
        // 1000 ms give 100 ms per frame and 10 fps, and the int cast truncates any fraction.
        int frameRate = (int) (1000.0 / ((double) totalLength / frameCount));

        string tempDir          = Path.Combine (Path.GetTempPath (), Guid.NewGuid ().ToString ());
        Directory.CreateDirectory (tempDir);

        try
        {
            logger.LogInformation ($"[{gifFileName}] Generating PNG's [{width}x{height}, {frameRate} fps, {totalLength} ms] using temp dir: {tempDir}");
            // The %04d pattern makes ffmpeg number the frames name.0001.png, name.0002.png and so
            // on.
            string outputFileName = Path.Combine (tempDir, Path.GetFileNameWithoutExtension (gifFileName) + ".%04d.png");

            // In ffmpeg, transpose=1 turns the image 90° clockwise and transpose=2 turns it
            // counterclockwise. A null rotate or any other enum value adds no filter.
            string transposeFilter = rotate.HasValue
                ? rotate.Value switch { GIF2PNGRotate.Clockwise => "transpose=1", GIF2PNGRotate.AntiClockwise => "transpose=2", _ => "" }
                : "";

            ProcessStartInfo psi    = new (ffmpeg)
            {
                RedirectStandardOutput  = false,
                RedirectStandardError   = false,
                UseShellExecute         = false,
                CreateNoWindow          = true
            };
            psi.ArgumentList.Add ("-i");
            psi.ArgumentList.Add (gifFileName);
            if (transposeFilter.Length > 0)
            {
                psi.ArgumentList.Add ("-vf");
                psi.ArgumentList.Add (transposeFilter);
            }
            psi.ArgumentList.Add (outputFileName);

            try
            {
                using Process proc = new() { StartInfo = psi, EnableRaisingEvents = true };
                proc.Start ();
                proc.WaitForExit ();

                // A nonzero exit code is only logged, and the archive is still built from whatever
                // the folder holds.
                if (proc.ExitCode != 0)
                    logger.LogError ($"[{gifFileName}] Generating thumbnail failed: {proc.ExitCode:X}h");

                string metaFile = Path.Combine (tempDir, Path.GetFileNameWithoutExtension (gifFileName) + ".json");
                File.WriteAllText (metaFile, JsonSerializer.Serialize (new ArchiveMetadata (width, height, frameRate), new JsonSerializerOptions { WriteIndented = true }));

                // CreateFromDirectory throws if the target file already exists, so any old archive
                // is removed first.
                if (File.Exists (targetFileName))
                    File.Delete (targetFileName);

                // With includeBaseDirectory false, the frames and JSON sit at the root of the zip.
                System.IO.Compression.ZipFile.CreateFromDirectory (tempDir, targetFileName, System.IO.Compression.CompressionLevel.Optimal, includeBaseDirectory: false);
            }
            catch (Exception ex)
            {
                logger.LogError ($"[{gifFileName}] Generating thumbnail failed: {ex.Message}");
                return Result.Failure ($"Error running ffprobe: {ex.Flatten().Message}");
            }
        }
        finally
        {
            logger.LogInformation ($"[{gifFileName}] Delete temp dir: {tempDir}");
            // Runs on both success and failure, so no temp frames are left behind.
            Directory.Delete (tempDir, recursive: true);
        }

        return Result.Success ();
    }
}
