/*
 * Mirrors a playlist fetched from a backend into the local video and overlay repositories. Process
 * fetches the playlist and branches on its state: Detached and NoLibrary strip remote-backed
 * entries, and OK runs sync. Sync clears leftover temp files, then handles overlays before videos.
 * Each loop downloads missing files through the shared download helper, appends and saves one
 * entry per item, then removes remote-backed entries whose file-name stem matches no remote UID.
 * Repositories are reloaded before each change instead of being kept across awaits.
 */
using Common;
using System;
using System.IO;
using System.Linq;
using Shared;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using User.Interfaces;
using User.Services.Helpers;
using User.Interfaces.Models;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;

namespace User.Services.Services;

public sealed class BackendSyncClient(
    BackendClient client, 
    IPlaylistRepository playlistRepository,
    IPlaylistService playlistService,
    IOverlaysRepository overlaysRepository,
    ConfigGeneral config, 
    HttpClient httpClient, 
    GIF2PNGConverter gif2pngConverter,
    ILogger<BackendSyncClient> logger )
{
    /// <summary>
    /// A failed backend call returns that failure unchanged. An unrecognised state returns a
    /// failure without touching local data.
    /// </summary>
    public async Task<Result> Process(CancellationToken cancellationToken) 
    { 
        logger.LogInformation("Get playlist from backend");
        Result<DPlaylist> playListResult = await client.GetPlaylist();
        if (!playListResult.TryGetValue(out DPlaylist playlist, out string playlistError)) {
            logger.LogError("Error getting playlist: {0}", playlistError);
            return playListResult;
        }
        logger.LogInformation("Playlist received: [{0}/{1}] {2} videos, {3} overlays", 
            playlist.UID, playlist.State, playlist.Videos.Length, playlist.Overlays.Length);
        return playlist.State switch {
            DPlaylistState.Detached => removeAllVideosAndOverlays(),
            DPlaylistState.NoLibrary => removeAllVideosAndOverlays(),
            DPlaylistState.OK => await sync(playlist, cancellationToken),
            _ => Result.Failure($"Unknown playlist state: {playlist.State}")
        };
    }

    /// <summary>
    /// Returns success once both loops finish. A download that fails only skips that item, and the
    /// item is tried again on the next Process because it is still missing from the repository.
    /// </summary>
    private async Task<Result> sync(DPlaylist playlist, CancellationToken cancellationToken)
    {
        logger.LogInformation("Sync starting");
        logger.LogInformation("Delete temporary files");
        // Removes partial downloads left under the ".tmp" name that download writes before
        // renaming. The pattern matches only files directly in the video directory.
        Path.Combine(config.VideoLocation, "*.tmp").Delete(logger);

        await syncOverlays(playlist.UID, playlist.Overlays, cancellationToken);
        await syncVideos(playlist.UID, playlist.Videos, cancellationToken);
        logger.LogInformation("Sync completed");
        return Result.Success();
    }

    private async Task<Result> syncVideos(Guid libraryUID, DVideoItem[] videos, CancellationToken cancellationToken)
    {
        logger.LogInformation("Sync {0} remote videos [libraryUID={1}]", videos.Length, libraryUID);
        foreach (DVideoItem remoteFile in videos) {
            // Reloaded on each pass because the previous pass saved an appended item. An entry
            // counts as present when its ID without extension equals the remote UID, ignoring
            // case. This holds only because download names local files after the URL's last
            // segment, so the skip works when that segment is "<uid>.<ext>".
            SPlaylist playlist = playlistRepository.Load();
            if (playlist.Items.Any(p => string.Compare(Path.GetFileNameWithoutExtension(p.ID), remoteFile.UID.ToString(), StringComparison.OrdinalIgnoreCase) == 0)) {
                logger.LogInformation("[{0}] Video already in playlist, skipping", remoteFile.UID);
                continue;
            }
            string? thumbLocalFile = null;
            // The thumbnail is optional. A missing URL or a failed download leaves thumbLocalFile
            // null, and the entry is saved without a thumbnail.
            if (!string.IsNullOrWhiteSpace(remoteFile.ThumbUrl)) {
                Result<string> thumbResult = await download("thumbnail", config.VideoLocation, remoteFile.ThumbUrl!, cancellationToken);
                if (thumbResult.TryGetValue(out thumbLocalFile) == false) thumbLocalFile = null;
            }
            Result<string> videoResult = await download("video", config.VideoLocation, remoteFile.ExternalUrl, cancellationToken);
            if (videoResult.TryGetValue(out string? videoLocalFile) == false) continue;
            string videoLocalID = Path.GetFileName(videoLocalFile!);
            // Reloaded after the awaited downloads so the append starts from the latest stored
            // state rather than the copy read before downloading.
            playlist = playlistRepository.Load();
            playlist = playlist with {
                LibraryUID = libraryUID,
                Items = [
                    .. playlist.Items, 
                    new SPlaylistItem(
                        videoLocalID,
                        remoteFile.FileName,
                        !string.IsNullOrEmpty(thumbLocalFile) ? Path.GetFileName(thumbLocalFile) : null,
                        remoteFile.Properties.Length,
                        remoteFile.Created,
                        remoteFile.Properties.BitRate,
                        remoteFile.Properties.FrameRate,
                        remoteFile.Properties.Duration,
                        Type: null,
                        remoteFile.Properties.Width, 
                        remoteFile.Properties.Height, 
                        IsCamera: false,
                        Disabled: false,
                        OverlayAnimation: OverlayAnimate.Full,
                        AttachedOverlayID: remoteFile.OverlayUID is null ? null : remoteFile.OverlayUID.ToString(),
                        CameraSettings: null,
                        new SItemRemote(remoteFile.UID, libraryUID)
                    )
                ]
            };
            // Saving after each item keeps earlier additions if a later download throws or the
            // loop is cancelled.
            playlistRepository.Save(playlist);
        }
        logger.LogInformation("Remove orphaned videos");
        // Only entries with Remote set are candidates. Entries without remote info are never
        // removed here.
        SPlaylist localPlaylist = playlistRepository.Load();
        string[] actualRemoteIds = videos.Select(p => p.UID.ToString()).ToArray();
        SPlaylistItem[] remoteItems = localPlaylist.Items.Where(p => p.Remote is not null).ToArray();
        foreach (SPlaylistItem remoteItem in remoteItems) {
            // Combining with the directory and then stripping the extension just yields the ID's
            // stem; for example, "abc.mp4" becomes "abc", which is compared with the remote UIDs.
            string localFileNameOnly = Path.GetFileNameWithoutExtension(Path.Combine(config.VideoLocation, remoteItem.ID));
            if (actualRemoteIds.Contains(localFileNameOnly, StringComparer.OrdinalIgnoreCase)) continue;
            logger.LogWarning("[{0}] Video not in remote playlist, removing", remoteItem.ID);
            // The wildcard deletes every file sharing the stem, such as "abc.mp4" and "abc.jpg". A
            // thumbnail whose URL name has a different stem stays on disk.
            Path.Combine(config.VideoLocation, localFileNameOnly + ".*").Delete(logger);
            localPlaylist = localPlaylist with {
                Items = [.. localPlaylist.Items.Where(p => p.ID != remoteItem.ID)]
            };
        }
        // Removals are collected in the record copy and saved once, unlike additions.
        playlistRepository.Save(localPlaylist);
        return Result.Success();
    }

    /// <summary>
    /// Follows the same pattern as syncVideos, but files go to an "overlays" subfolder. A thumbnail
    /// download is required here, so a failure skips the overlay.
    /// </summary>
    private async Task<Result> syncOverlays(Guid libraryUID, DOverlayItem[] overlays, CancellationToken cancellationToken)
    {
        string localLocation = Path.Combine(config.VideoLocation, "overlays");
        logger.LogInformation("Sync {0} remote overlays [libraryUID={1}]", overlays.Length, libraryUID);
        foreach (DOverlayItem remoteFile in overlays) {
            SOverlays playlist = overlaysRepository.Load();
            if (playlist.Items.Any(p => string.Compare(Path.GetFileNameWithoutExtension(p.ID), remoteFile.UID.ToString(), StringComparison.OrdinalIgnoreCase) == 0)) {
                logger.LogInformation("[{0}] Overlay already in playlist, skipping", remoteFile.UID);
                continue;
            }
            Result<string> thumbResult = await download("thumbnail", localLocation, remoteFile.ExternalThumbUrl, cancellationToken);
            if (thumbResult.TryGetValue(out string? thumbLocalFile) == false) continue;
            Result<string> overlayResult = await download("overlay", localLocation, remoteFile.ExternalUrl, cancellationToken);
            if (overlayResult.TryGetValue(out string? overlayLocalFile) == false) continue;
            // The converted file gets the same stem with the PNGZ extension, so orphan removal's
            // "<stem>.*" pattern deletes it too.
            if (remoteFile.Type == OverlayType.Video) gif2pngConverter.Convert(overlayLocalFile!, Path.ChangeExtension(overlayLocalFile!, Consts.PNGZ_EXT));
            string localID = Path.GetFileName(overlayLocalFile!);
            playlist = overlaysRepository.Load();
            playlist = playlist with {
                LibraryUID = libraryUID,
                Items = [
                    .. playlist.Items, 
                    new SOverlayItem(
                        localID,
                        remoteFile.FileName,
                        Path.GetFileName(remoteFile.ExternalThumbUrl),
                        remoteFile.Properties.Width, 
                        remoteFile.Properties.Height,
                        new SItemRemote(remoteFile.UID, libraryUID),
                        remoteFile.Type
                    )
                ]
            };
            overlaysRepository.Save(playlist);
        }
        logger.LogInformation("Remove orphaned overlays");
        SOverlays localPlaylist = overlaysRepository.Load();
        string[] actualRemoteIds = overlays.Select(p => p.UID.ToString()).ToArray();
        SOverlayItem[] remoteItems = localPlaylist.Items.Where(p => p.Remote is not null).ToArray();
        foreach (SOverlayItem remoteItem in remoteItems) {
            string localFileNameOnly = Path.GetFileNameWithoutExtension(Path.Combine(localLocation, remoteItem.ID));
            if (actualRemoteIds.Contains(localFileNameOnly, StringComparer.OrdinalIgnoreCase)) continue;
            logger.LogWarning("[{0}] Overlay not in remote playlist, removing", remoteItem.ID);
            Path.Combine(localLocation, localFileNameOnly + ".*").Delete(logger);
            localPlaylist = localPlaylist with {
                Items = [.. localPlaylist.Items.Where(p => p.ID != remoteItem.ID)]
            };
        }
        overlaysRepository.Save(localPlaylist);
        return Result.Success();
    }

    /// <summary>
    /// Returns the local path on success. An existing file at the target name is reused without
    /// checking its content or size.
    /// </summary>
    private async Task<Result<string>> download(string prefix, string localDir, string url, CancellationToken cancellationToken)
    {
        // The last segment of the URL becomes the local file name; for example, ".../abc.mp4"
        // gives localDir/abc.mp4 and the temp file localDir/abc.tmp.
        string fileNameOnly = Path.GetFileName(url);
        string localFileName = Path.Combine(localDir, fileNameOnly);
        if (File.Exists(localFileName)) { 
            logger.LogInformation("[{0}] {1} already downloaded [{2}]: {3}", fileNameOnly, prefix, url, localFileName);
            return localFileName;
        }
        string tempFileName = Path.ChangeExtension(localFileName, ".tmp");
        try {
            using Stream stm = await httpClient.GetStreamAsync(url, cancellationToken);
            logger.LogInformation("[{0}] {1} downloading [{2}]: {3}", fileNameOnly, prefix, url, localFileName);
            // The stream is closed before the move so the file is not held open when it is
            // renamed.
            using (FileStream fs = new(tempFileName, FileMode.Create, FileAccess.Write, FileShare.None)) {
                await stm.CopyToAsync(fs, cancellationToken);
            }
            // Moving into place only after a full copy keeps partially written data from ever
            // appearing under the final name. File.Move without overwrite throws if the target
            // exists, which lands in the catch.
            File.Move(tempFileName, localFileName);
            logger.LogInformation("[{0}] {1} downloaded [{2}]: {3}", fileNameOnly, prefix, url, localFileName);
            return localFileName;
        }
        catch (Exception ex) { 
            logger.LogError("[{0}] {1} download [{2}]: {3}, exception: {4}", fileNameOnly, prefix, url, localFileName, ex.Flatten().Message);
            tempFileName.Delete(logger);
            return Result.Failure<string>($"Failed to download file from {url}: " + ex.Flatten().Message);
        }
    }

    /// <summary>
    /// Only detaches repository entries. Downloaded files are not deleted here.
    /// </summary>
    private Result removeAllVideosAndOverlays()
    {
        logger.LogInformation("Playlist is detached: [1] removing all videos");
        SPlaylist playlist = playlistRepository.Load();
        // Keeps local-only entries (Remote null) and clears LibraryUID.
        playlist = playlist with {
            Items = [.. playlist.Items.Where(p => p.Remote is null)],
            LibraryUID = null,
        };
        playlistRepository.Save(playlist);
        // Check runs after each save, first on the playlist service and then on the overlay
        // repository.
        playlistService.Check();

        logger.LogInformation("Playlist is detached: [2] removing all overlays");
        SOverlays overlays = overlaysRepository.Load();
        overlays = overlays with {
            Items = [.. overlays.Items.Where(p => p.Remote is null)],
            LibraryUID = null,
        };
        overlaysRepository.Save(overlays);
        overlaysRepository.Check();

        return Result.Success();
    }
}
