using System.Diagnostics;
using System.Globalization;
using System.Reactive;
using System.Text.RegularExpressions;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;

namespace User.Services.Helpers
{
    /// <summary>
    /// Runs yt-dlp as a child process for one URL and reports progress through onProgress as whole
    /// percents from 0 to 100.
    /// </summary>
    public sealed class YTDownloader(ILogger<YTDownloader> logger, Action<double> onProgress)
    {
        public async Task<Result<YTFileInfo>> Download(string url, string targetFileNameOnly, CancellationToken cancellationToken = default)
        {
            // The "--" separator keeps a URL that starts with a dash from being read as a yt-dlp
            // option.
            var psi = new ProcessStartInfo("yt-dlp")
            {
                ArgumentList = { "-o", targetFileNameOnly, "--write-info-json", "--progress", "--", url },
                RedirectStandardOutput = true,
                RedirectStandardError = false,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            YTFileInfo? result = null;
            using var proc = new Process
            {
                StartInfo = psi,
                EnableRaisingEvents = true
            };

            try
            {
                proc.Start();

                int currentPercent = 0;
                onProgress(currentPercent);
                // Percent values only rise: a line is reported only when its parsed value exceeds
                // the last one sent, so repeated or lower values from later streams are dropped.
                while (!proc.StandardOutput.EndOfStream)
                {
                    var line = await proc.StandardOutput.ReadLineAsync(cancellationToken);
                    if (line is null)
                        continue;

                    // The info.json file is expected to be written before the destination line
                    // appears; video details are read from it at that point.
                    if (line.Contains("[download] Destination:"))
                    {
                        var jsonFileName = $"{targetFileNameOnly}.info.json";
                        if (!File.Exists(jsonFileName))
                        {
                            logger.LogError("[{0}] Can't find info.json file", url);
                            proc.Kill();
                            deleteTempFiles(url, targetFileNameOnly);
                            return Result.Failure<YTFileInfo>("Can't find info.json file");
                        }

                        var json = File.ReadAllText(jsonFileName);
                        var jsonInfo = System.Text.Json.JsonSerializer.Deserialize<YTInfoJson>(json);
                        if (jsonInfo == null)
                        {
                            proc.Kill();
                            deleteTempFiles(url, targetFileNameOnly);
                            logger.LogError("[{0}] Failed to parse info.json file", url);
                            return Result.Failure<YTFileInfo>("Failed to parse info.json file");
                        }

                        // Live streams are rejected because the download would not end.
                        if (jsonInfo.is_live)
                        {
                            proc.Kill();
                            deleteTempFiles(url, targetFileNameOnly);
                            logger.LogError("[{0}] Live streams are not supported", url);
                            return Result.Failure<YTFileInfo>("Live streams are not supported");
                        }
                        
                        // vbr is truncated to an int, so a bitrate of 1234.9 becomes 1234.
                        result = new YTFileInfo(
                            jsonInfo.title, jsonInfo.width, jsonInfo.height, jsonInfo.duration, jsonInfo.fps, (int)jsonInfo.vbr, $"{targetFileNameOnly}.{jsonInfo.ext}");
                        continue;
                    }

                    var m = rxPROGRESS.Match(line);
                    if (m.Success
                        && double.TryParse(m.Groups[1].Value, CultureInfo.InvariantCulture, out var percent)
                        && percent > currentPercent)
                        onProgress(currentPercent = (int)percent);
                }

                await proc.WaitForExitAsync(cancellationToken);
                // A non-zero exit code counts as failure even if info was parsed, and every file
                // sharing the target prefix is removed.
                if (proc.ExitCode != 0)
                {
                    deleteTempFiles(url, targetFileNameOnly);
                    logger.LogError("[{0}] yt-dlp exited with code {1}", url, proc.ExitCode);
                    return Result.Failure<YTFileInfo>($"Can't found url (exit code {proc.ExitCode})");
                }

                if (result == null)
                {
                    deleteTempFiles(url, targetFileNameOnly);
                    logger.LogError("[{0}] Failed to get video info", url);
                    return Result.Failure<YTFileInfo>("Failed to get video info");
                }

                // Done
                onProgress(100);
                return result;
            }
            catch (Exception ex)
            {
                // The process may already have ended, so Kill is guarded and any error from it is
                // ignored, leaving the cleanup below to run.
                if (!proc.HasExited)
                {
                    try { proc.Kill(); } catch { }
                }

                deleteTempFiles(url, targetFileNameOnly);
                logger.LogError("[{0}] Download failed: {1}", url, ex.Message);
                return Result.Failure<YTFileInfo>("Download failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Deletes every file whose name starts with the target name and a dot, such as the partial
        /// video and the info.json. targetFileNameOnly must include a directory, or the
        /// null-forgiven GetDirectoryName result is not usable.
        /// </summary>
        private void deleteTempFiles(string url, string targetFileNameOnly)
        {
            foreach (var temp in Directory.GetFiles(Path.GetDirectoryName(targetFileNameOnly)!, $"{Path.GetFileName(targetFileNameOnly)}.*"))
            {
                try
                {
                    File.Delete(temp);
                }
                catch (Exception ex)
                {
                    logger.LogWarning("[{0}] Failed to delete temp file {1}: {2}", url, temp, ex.Message);
                }
            }
        }

        /// <summary>
        /// Matches only decimals such as "42.5%"; whole numbers with no fraction are not matched.
        /// </summary>
        private static readonly Regex rxPROGRESS = new Regex(@"(\d+\.\d+)%");
        private sealed record YTInfoJson(string title, int width, int height, int duration, int fps, double vbr, string ext, bool is_live);

    }
}
