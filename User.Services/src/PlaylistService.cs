/*
 * Keeps the playlist of local video files, YouTube links and camera streams, loading it whole from
 * the repository and saving it whole after each change. Each Add path builds an SPlaylistItem from
 * its own source: probed file metadata, YouTube API data, or stream info. It then appends the item
 * under the shared lock after checking for a duplicate ID. Delete removes an item, moves playback
 * on if that item was on screen, then deletes its file and thumbnail. Check matches the video
 * folder against the playlist, and GetNext picks the next playable item, wrapping round unless
 * looping is disabled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using CSharpFunctionalExtensions;
using Common;
using Google.Apis.YouTube.v3;
using Google.Apis.YouTube.v3.Data;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using Shared;
using User.Interfaces;
using User.Interfaces.Models;

namespace User.Services
{
    sealed class PlaylistService : IPlaylistService
    {
        /// <summary>
        /// Static, so all instances share one lock; it serializes the load-modify-save steps in the
        /// Add methods and Delete so two changes cannot overwrite each other's save.
        /// </summary>
        private static readonly Lock lck = new();

        private readonly IPlaylistRepository playlistRepository;
        private readonly ILogger<PlaylistService> logger;
        /// <summary>
        /// VideoLocation is the folder holding local videos; a local item's ID is its file name
        /// inside that folder.
        /// </summary>
        private readonly ConfigGeneral config;
        private readonly Helpers.VideoInfoReader videoInfoReader;
        private readonly YouTubeService youTubeService;
        /// <summary>
        /// Used to resolve IMainWindowHost, IControlService and IScreenStateRepository at the
        /// moment they are needed.
        /// </summary>
        private readonly IServiceProvider serviceProvider;

        public PlaylistService(IPlaylistRepository repo, ILogger<PlaylistService> logger, ConfigGeneral config, Helpers.VideoInfoReader videoInfoReader, YouTubeService youTubeService, IServiceProvider serviceProvider)
        {
            playlistRepository = repo;
            this.logger = logger;
            this.config = config;
            this.videoInfoReader = videoInfoReader;
            this.youTubeService = youTubeService;
            this.serviceProvider = serviceProvider;
        }

        public void Check()
        {
            // Creating the folder first lets the enumeration below run on a fresh install instead
            // of throwing.
            if (!Directory.Exists(config.VideoLocation)) Directory.CreateDirectory(config.VideoLocation);

            var playlist = playlistRepository.Load();
            // IDs are lowercased so the match with file names ignores case; an item "Clip.MP4"
            // keeps the file clip.mp4.
            var usedFiles = new HashSet<string>(playlist.Items.Select(p => p.ID.ToLowerInvariant()));

            foreach (var fn in Directory.EnumerateFiles(config.VideoLocation, "*.*", SearchOption.TopDirectoryOnly))
            {
                // Only files whose extension, leading dot included, is in
                // SUPPORTED_VIDEO_EXTENSIONS are looked at; any other file in the folder is left
                // alone.
                if (!Common.Consts.SUPPORTED_VIDEO_EXTENSIONS.Contains(Path.GetExtension(fn))) continue;

                // A thumbnail sits beside its video with the same name and a .jpg extension, so
                // a.mp4 pairs with a.jpg.
                var tfn = Path.ChangeExtension(fn, ".jpg");
                if (!File.Exists(tfn)) videoInfoReader.GenerateThumbnail(fn);

                var fileNameOnly = Path.GetFileName(fn).ToLowerInvariant();
                if (usedFiles.Contains(fileNameOnly))
                {
                    continue;
                }

                try
                {
                    // A supported file that no item references is deleted; a failed delete is
                    // logged and the loop goes on to the next file.
                    logger.LogWarning("[{0}] File not in playlist, remove", fileNameOnly);
                    File.Delete(fn);
                }
                catch (Exception ex)
                {
                    logger.LogError("[{0}] Error deleting file: {1}", fileNameOnly, ex.Flatten().Message);
                }
            }
        }

        /// <summary>
        /// Matches the ID exactly and case-sensitively, unlike Check, and returns null when no item
        /// has it.
        /// </summary>
        public SPlaylistItem? Get(string id)
        {
            var playlist = playlistRepository.Load();
            return playlist.Items.FirstOrDefault(p => p.ID == id);
        }

        public Result Add(string id, string originalFileName)
        {
            // The id is a file name already placed in VideoLocation, so the stored item ID is that
            // name.
            var fn = Path.Combine(config.VideoLocation, id);
            // Rejects ids that resolve outside the folder, such as "../x.mp4", before any file is
            // probed.
            if (!IsInVideoLocation(fn)) return Result.Failure("Invalid file name");
            // Probing and thumbnail generation run outside the lock; any failure returns the
            // reader's error and nothing is saved.
            if (!videoInfoReader.Read(fn).TryGetValue(out var info, out var err)) return Result.Failure(err);
            if (!videoInfoReader.GenerateThumbnail(fn).TryGetValue(out var tfn, out err)) return Result.Failure(err);

            var file = new FileInfo(fn);
            var newItem = new SPlaylistItem(id, originalFileName, tfn, file.Length, DateTime.UtcNow, info.BitRate, info.FrameRate, info.Duration.TotalSeconds, null, info.Width, info.Height, false, false, OverlayAnimate.None, null, null, null);

            int existsItems;
            using (lck.EnterScope())
            {
                var playlist = playlistRepository.Load();
                if (playlist.Items.Any((i) => i.ID == id)) return Result.Failure("Already exists");
                // The count is taken before the append so the code after the lock can tell whether
                // the playlist was empty.
                existsItems = playlist.Items.Length;
                playlist = playlist with { Items = playlist.Items.Append(newItem).ToArray() };
                playlistRepository.Save(playlist);
            }

            // Adding the first item starts it on the main window at once; this runs after the lock
            // is released.
            if (existsItems == 0) serviceProvider.GetRequiredService<IMainWindowHost>().SetPlay(newItem, null);

            return Result.Success();
        }

        public async Task<Result> Add(string link, PlaylistLinkType linkType)
        {
            // Only the short youtu.be form is accepted.
            if (!link.StartsWith("https://youtu.be/", StringComparison.OrdinalIgnoreCase)) return Result.Failure("Invalid link, must be start from https://youtu.be/");

            var rx = new Regex(@"https://\S+/(\S+?)\?");
            if (!link.Contains('?')) link += "?";
            var match = rx.Match(link);
            if (!match.Success) return Result.Failure("Invalid Youtube link");

            var thumbUrl = "";
            var durationSeconds = 0;

            try
            {
                // Two API calls are made: the snippet for the max-resolution thumbnail and
                // contentDetails for the duration. Any exception is swallowed so the item is still
                // added with default values.
                var reqSnippet = youTubeService.Videos.List("snippet");
                reqSnippet.Id = match.Groups[1].Value;
                if (((await reqSnippet.ExecuteAsync()).Items?.FirstOrDefault()?.Snippet is VideoSnippet snippet)) thumbUrl = snippet.Thumbnails?.Maxres?.Url ?? "";

                var reqContentDetails = youTubeService.Videos.List("contentDetails");
                reqContentDetails.Id = match.Groups[1].Value;

                // The duration is an ISO 8601 string; "PT4M13S" parses to 253 seconds, and any
                // fraction is truncated by the int cast.
                if (((await reqContentDetails.ExecuteAsync()).Items?.FirstOrDefault()?.ContentDetails.Duration is string duration)) durationSeconds = (int)XmlConvert.ToTimeSpan(duration).TotalSeconds;
            }
            catch
            {
                // no throw
            }

            // With no API thumbnail, the URL is built from the video ID on the public image host.
            if (string.IsNullOrEmpty(thumbUrl)) thumbUrl = $"https://img.youtube.com/vi/{match.Groups[1].Value}/maxresdefault.jpg";
            // Size, bitrate, frame rate and dimensions are unknown for a link, so they are 0; the
            // link itself is both ID and file name.
            var newItem = new SPlaylistItem(link, link, thumbUrl, 0, DateTime.UtcNow, 0, 0, durationSeconds, linkType, 0, 0, false, false, OverlayAnimate.None, null, null, null);

            using (lck.EnterScope())
            {
                var playlist = playlistRepository.Load();
                if (playlist.Items.Any((i) => i.ID == link)) return Result.Failure("Already exists");
                playlist = playlist with { Items = playlist.Items.Append(newItem).ToArray() };
                playlistRepository.Save(playlist);
            }

            return Result.Success();
        }

        /// <summary>
        /// The camera name becomes the item ID, so two cameras cannot share a name. A null
        /// streamInfo gives 0 for bitrate, width and height.
        /// </summary>
        public Result AddCamera(string cameraUrl, string cameraName, int playTime, RTSPStreamInfo streamInfo)
        {
            // Создаем элемент плейлиста для камеры
            var newItem = new SPlaylistItem(
                ID: cameraName,                                         // имя камеры как ID
                FileName: cameraName,                                   // имя камеры как FileName
                Thumbnail: null,                                        // нет превью
                Length: 0,                                              // размер не известен
                Added: DateTime.UtcNow,                                 // текущее время
                Bitrate: streamInfo?.Bitrate ?? 0,                     // битрейт из информации о потоке
                Framerate: 0,                                          // частота кадров не известна
                Duration: playTime,                                    // время показа из настроек
                Type: null,                                            // не ссылка на Youtube
                Width: streamInfo?.Width ?? 0,                         // ширина из информации о потоке
                Height: streamInfo?.Height ?? 0,                       // высота из информации о потоке
                IsCamera: true,                                        // это камера
                Disabled: false,                                       // активна
                OverlayAnimation: OverlayAnimate.None,                 // без анимации
                AttachedOverlayID: null,                               // без оверлея
                CameraSettings: cameraUrl,                             // URL потока
                null
                );

            // The item's ID is the camera name, so the duplicate check compares IDs with it.
            using (lck.EnterScope())
            {
                var playlist = playlistRepository.Load();
                if (playlist.Items.Any((i) => i.ID == cameraName)) return Result.Failure("Already exists");
                playlist = playlist with { Items = playlist.Items.Append(newItem).ToArray() };
                playlistRepository.Save(playlist);
            }

            return Result.Success();
        }

        /// <summary>
        /// Removes the item from the playlist; when it is the one on screen, switches playback to
        /// the next item or clears it. Then deletes the file and its thumbnail.
        /// </summary>
        public async Task<Result> Delete(string id)
        {
            // An id that is not in the playlist leaves the items unchanged, but the playlist is
            // still saved.
            using (lck.EnterScope())
            {
                var playlist = playlistRepository.Load();
                playlist = playlist with { Items = playlist.Items.Where(i => i.ID != id).ToArray() };
                playlistRepository.Save(playlist);
            }

            // The item is already gone, so GetNext finds no index for id and returns the first
            // playable item, or null when looping is disabled.
            var newPlaylistItem = GetNext(id);

            var cs = serviceProvider.GetRequiredService<IControlService>();
            // Only the item on screen moves playback on; any other item leaves it playing.
            var onScreen = serviceProvider.GetRequiredService<IScreenStateRepository>().ID == id;
            if (onScreen && newPlaylistItem != null)
            {
                logger.LogInformation("Removed current playing item, next will be {0}", newPlaylistItem);
                // Plays the next item by its ID through the control service.
                await cs.Play(newPlaylistItem.ID, null);
            }
            else if (onScreen)
            {
                await cs.Clear();
            }

            // YouTube and camera IDs also reach this path; when the combined path resolves outside
            // the folder, the method returns success without touching any file.
            var fullFileName = Path.Combine(config.VideoLocation, id);
            if (!IsInVideoLocation(fullFileName)) return Result.Success();
            if (File.Exists(fullFileName))
            {
                try
                {
                    File.Delete(fullFileName);
                }
                catch (Exception ex)
                {
                    logger.LogError("[{0}] Error deleting file: {1}", fullFileName, ex.Flatten().Message);
                }
            }

            // Uses the same naming rule for thumbnails as Check; each delete failure is logged and
            // does not fail the call.
            var thumbFileName = Path.ChangeExtension(fullFileName, ".jpg");
            if (File.Exists(thumbFileName))
            {
                try
                {
                    File.Delete(thumbFileName);
                }
                catch (Exception ex)
                {
                    logger.LogError("[{0}] Error deleting file: {1}", thumbFileName, ex.Flatten().Message);
                }
            }

            return Result.Success();
        }

        /// <summary>
        /// Resolves both paths to absolute form and compares prefixes. The trailing separator stops
        /// a sibling folder such as "videos2" from matching the base "videos". An empty
        /// VideoLocation falls back to the working directory, and the comparison ignores case only
        /// on Windows.
        /// </summary>
        private bool IsInVideoLocation(string path)
        {
            var baseDir = Path.GetFullPath(string.IsNullOrEmpty(config.VideoLocation) ? "." : config.VideoLocation);
            if (!Path.EndsInDirectorySeparator(baseDir)) baseDir += Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(baseDir, OperatingSystem.IsWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }

        /// <summary>
        /// Example with items [A, B disabled, C]: current A returns C; current C is last, so it
        /// returns A when looping is on. Current B fails the filter, so its index is -1 and the
        /// result is A.
        /// </summary>
        public SPlaylistItem? GetNext(string? currentId)
        {
            // The playlist is loaded fresh on each call, so the result reflects the latest save.
            var playlist = playlistRepository.Load();
            
            // Проверяем, что плейлист не пустой
            if (playlist.Items.Length == 0) return null;
            
            // Функция фильтрации: не отключен, соответствует ориентации и файл существует
            Func<SPlaylistItem, bool> filter = p => 
                !p.Disabled && 
                p.GetOrientation() == playlist.Orientation && 
                File.Exists(Path.Combine(config.VideoLocation, p.ID));
            
            // Если текущий ID не задан, возвращаем первый подходящий элемент
            if (currentId == null) 
                return playlist.Items.FirstOrDefault(filter);
            
            // Ищем индекс текущего элемента, проверяя его на соответствие фильтру
            var currentIdx = Array.FindIndex(playlist.Items, i => i.ID == currentId && filter(i));
            
            // Если элемент не найден или является последним, переходим к первому подходящему (если циклическое проигрывание включено)
            if (currentIdx < 0 || currentIdx == playlist.Items.Length - 1)
                return playlist.LoopDisabled ? null : playlist.Items.FirstOrDefault(filter);
            
            // Ищем следующий подходящий элемент после текущего
            for (var i = currentIdx + 1; i < playlist.Items.Length; i++)
                if (filter(playlist.Items[i])) 
                    return playlist.Items[i];
            
            // Если подходящих элементов нет после текущего, переходим к первому (при циклическом проигрывании)
            return playlist.LoopDisabled ? null : playlist.Items.FirstOrDefault(filter);
        }
    }
}
