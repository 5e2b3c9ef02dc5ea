using CSharpFunctionalExtensions;
using Shared;
using Xabe.FFmpeg;
using Common;
using Microsoft.Extensions.Logging;
using User.Interfaces;
using User.Interfaces.Models;
using User.Interfaces.Models.Plugins;
using System.IO.Compression;
using System.Text.Json;

namespace User.Services.Services
{
    public partial class PlaylistService
    {
        private sealed partial record vPlaylist
        {
            /// <summary>
            /// Matches by path suffix, ignoring case, and returns -1 when no entry matches.
            /// </summary>
            public int FindByUrl(string url)
                => ps.FindIndex(p => p.Path.EndsWith(url, StringComparison.OrdinalIgnoreCase));

            /// <summary>
            /// Always succeeds; duplicates are only logged, and downloads run later in the queue.
            /// </summary>
            public async Task<Result> AddYouTubeLinks(IReadOnlyCollection<string> rs, CancellationToken cancellationToken) 
            {
                foreach (var url in rs)
                {
                    var added = downloader.Enqueue(url);
                    if (added == false)
                        logger.LogWarning("Failed to add YouTube video to download queue (Probably already in queue)");
                    else
                        logger.LogInformation("Added YouTube video to download queue");
                }
                
                return Result.Success();
            }
        }
    }
}
