using Common;
using CSharpFunctionalExtensions;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Logging;
using Shared;
using User.Interfaces;
using User.Interfaces.Models;
using User.Interfaces.Models.Plugins;
using User.Services.Helpers;
using Xabe.FFmpeg;

namespace User.Services.Services
{
    public partial class PlaylistService
    {
        private sealed partial record vPlaylist
        {
            public vPlaylist MakePlayNext(TimeSpan playNext)
                => this with { PlayNext = playNext };

            /// <summary>
            /// Media files are deleted before the library entry is removed; a failure in
            /// RemoveMedia returns early and keeps ps intact.
            /// </summary>
            public async Task<Result> Detach(bool deleteMedia, CancellationToken cancellationToken)
            {
                var deleted = new List<string>();
                if (deleteMedia)
                {
                    foreach (var p in si)
                    {
                        // Strips the video root so the path can be combined with both the video
                        // and thumbnail roots.
                        var filename = p.Path.Replace(config.VideoLocation, "").TrimStart('/');
                        var source = Path.Combine(config.VideoLocation, filename);
                        { // video file
                            File.Delete(source);
                            deleted.Add(p.Path);
                        }
                        { // tumbnail file
                            var th = Path.Combine(config.ThumbLocation, filename, "index.jpg");
                            if (File.Exists(th))
                            {
                                File.Delete(th);
                                deleted.Add(th);
                            }
                        }
                        { // thumbnail directory
                            var thDir = Path.Combine(config.ThumbLocation, filename);
                            if (Directory.Exists(thDir))
                            {
                                Directory.Delete(thDir, true);
                                deleted.Add(thDir);
                            }
                        }
                    }
                    var z = await PlaylistManager.RemoveMedia(url, filterRegex, deleted, cancellationToken);
                    if (z.IsFailure)
                        return z;
                }

                ps.Clear();
                // On success the returned value lists the deleted paths followed by a status line.
                return PlaylistManager.Remove(url)
                    .WhenFailure(e => logger.LogError("Failed to detach: {0}", e))
                    .OnSuccessTry(() => logger.LogInformation("Playlist {PlaylistName} detached", Name))
                    .OnBoth(v => string.Join(Environment.NewLine, deleted.Append(v.IsSuccess ? $"Playlist '{Name}' detached from library" : v.Error)));
            }

            public Result Download(CancellationToken cancellationToken)
            {
                foreach (var p in ps)
                {
                    if (cancellationToken.IsCancellationRequested)
                        break;

                    if (File.Exists(p.Path))
                        continue;

                    Directory.CreateDirectory(Path.GetDirectoryName(p.Path)!);

                    // Blocks on each download in turn; the first failure stops the rest.
                    var result = YDownloader.Download(p.Path, p.Title, cancellationToken).Result;
                    if (result.IsFailure)
                    {
                        return result;
                    }
                }

                return Result.Success();
            }

            public Task<Result> Purge(CancellationToken cancellationToken)
            {
                if (cancellationToken.IsCancellationRequested)
                    return Task.FromResult(Result.Failure("Purge operation cancelled"));

                // Keys are paths relative to the video root with slash separators and no
                // surrounding slashes, so they match the relativePath computed below.
                var existing = ps
                    .Select(p => p.Path.Replace(config.VideoLocation, string.Empty).Trim('/'))
                    .ToHashSet(StringComparer.OrdinalIgnoreCase);
                var purged = new List<string>();

                // Any file under the video root that is not referenced by this playlist is
                // deleted, searching subdirectories as well.
                foreach (var file in Directory.EnumerateFiles(config.VideoLocation, "*", SearchOption.AllDirectories))
                {
                    if (cancellationToken.IsCancellationRequested)
                        return Task.FromResult(Result.Failure("Purge operation cancelled"));

                    var relativePath = Path.GetRelativePath(config.VideoLocation, file).Replace(Path.DirectorySeparatorChar, '/');
                    if (existing.Contains(relativePath))
                        continue;

                    File.Delete(file);
                    purged.Add(relativePath);
                    logger.LogInformation("Purged unused video file {File}", relativePath);
                }

                return Task.FromResult<Result>(Result.Success(purged.Count == 0
                    ? $"No unused files found in {Name}"
                    : $"Purged {purged.Count} unused file(s):{Environment.NewLine}{string.Join(Environment.NewLine, purged)}"));
            }
        }
    }
}
