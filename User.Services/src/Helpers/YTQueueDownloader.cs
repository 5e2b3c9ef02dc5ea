using System.Reactive.Linq;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;
using User.Interfaces;
using User.Interfaces.Models;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Reactive.Concurrency;
using Common;

namespace User.Services.Helpers
{
    /// <summary>
    /// Queues downloads keyed by URL, ignoring case, and runs at most MAX_CONCURRENT of them at the
    /// same time.
    /// </summary>
    public sealed class YTQueueDownloader
    {
        private const int MAX_CONCURRENT = 2;
        private readonly ILogger<YTQueueDownloader> logger;
        private readonly ILogger<YTDownloader> loggerYTDownloader;
        private readonly IHubRepository hubRepository;
        private readonly ConfigGeneral config;
        private readonly IPlaylistService playlistService;
        private readonly object lck = new();
        private readonly HashSet<DownloadItem> items = new();
        private readonly Subject<DownloadItem> queue = new();
        private IDisposable subscription;

        public YTQueueDownloader(ILogger<YTQueueDownloader> logger, ILogger<YTDownloader> loggerYTDownloader, IHubRepository hubRepository, ConfigGeneral config, IPlaylistService playlistService)
        {
            this.logger = logger;
            this.hubRepository = hubRepository;
            this.config = config;
            this.loggerYTDownloader = loggerYTDownloader;
            this.playlistService = playlistService;
            // Defer starts each download only when Merge subscribes to it, so the concurrency
            // limit governs when downloads actually begin. Each item's token source is disposed
            // once its download finishes.
            this.subscription = queue.ObserveOn(TaskPoolScheduler.Default)
                .Select(item => Observable.Defer(() => download(item).ToObservable()))
                .Merge(MAX_CONCURRENT)
                .Subscribe(result =>
                {
                    result.cts.Dispose();
                    logger.LogInformation("[{0}] Completed", result.url);
                });
        }

        private async Task<DownloadItem> download(DownloadItem item)
        {
            try
            {
                await hubRepository.DownloadProgress(new JDownloadItem(item.url, 0));
                // Progress callbacks store the value on the item so that GetInProgress can report
                // it. The hub call's task is not awaited.
                var ytdownloader = new YTDownloader(loggerYTDownloader, progress => hubRepository.DownloadProgress(new JDownloadItem(item.url, item.progress = (int)progress)));

                // Download the file
                var newObjectId = $"{Guid.NewGuid()}";
                var targetFileName = Path.Combine(config.VideoLocation, $"{newObjectId}");
                Result<YTFileInfo> downloadResult = await ytdownloader.Download(item.url, targetFileName, item.cts.Token);
                if (!downloadResult.TryGetValue(out var download, out var downloadError))
                {
                    logger.LogError("Error downloading {0}: {1}", item.url, downloadError);
                    await hubRepository.DownloadError(new JDownloadItem(item.url, 0), downloadError);
                    return item;
                }
                
                Result addResult = playlistService.Add(Path.GetFileName(download.TargetFileName), download.Title);
                if (addResult.TryGetError(out var addError))
                {
                    logger.LogError("[{0}] Error adding file: {1}", item.url, addError);
                    await hubRepository.DownloadError(new JDownloadItem(item.url, 100), addError);
                }
                else
                {
                    logger.LogInformation("[{0}] Added file to playlist: {1}", item.url, newObjectId);
                }

                // Done
                await hubRepository.DownloadCompleted(new JDownloadItem(item.url, item.progress = 100));
                return item;
            }
            catch (Exception ex)
            {
                // A failure here must not end the merged stream, or later queued downloads never run.
                logger.LogError("[{0}] Download failed: {1}", item.url, ex.Message);
                return item;
            }
            finally
            {
                // Removing the item in finally lets the same URL be queued again after a success,
                // failure or cancellation.
                lock (lck)
                    items.Remove(item);
            }
        }

        public bool Enqueue(string url)
        {
            var item = new DownloadItem(url);
            lock (lck)
            {
                // Add fails for a URL that is already queued or running, compared without regard
                // to case, so duplicates are rejected.
                if (!items.Add(item))
                    return false;
            }

            // OnNext is called outside the lock; the subject alone decides the order in which
            // items are processed.
            queue.OnNext(item);
            return true;
        }

        public bool Cancel(string url)
        {
            DownloadItem? item;
            lock (lck)
            {
                item = items.FirstOrDefault(p => string.Compare(p.url, url, StringComparison.OrdinalIgnoreCase) == 0);

                if (item == null)
                    return false;

                // Cancellation reaches the yt-dlp read loop through the token; the item stays in the
                // set until download's finally block runs, so under the lock its token source is not
                // yet disposed.
                item.cts.Cancel();
            }
            return true;
        }

        public JDownloadItem[] GetInProgress()
        {
            lock (lck)
                return items.Select(p => new JDownloadItem(p.url, p.progress)).ToArray();
        }

        private sealed class DownloadItem
        {
            public string url { get; init; }
            public int progress { get; set; }
            public CancellationTokenSource cts { get; } = new();

            public DownloadItem(string url)
                => this.url = url;

            /// <summary>
            /// Equality and hashing both use the URL ignoring case, which keeps the HashSet and
            /// Cancel in agreement.
            /// </summary>
            public override bool Equals(object? obj)
            {
                if (obj is not DownloadItem item)
                    return false;

                return string.Compare(item.url, url, StringComparison.OrdinalIgnoreCase) == 0;
            }

            public override int GetHashCode()
                => url.GetHashCode(StringComparison.OrdinalIgnoreCase);

        }
    }
}
