/*
 * Keeps overlays.json under the playlist path as the list of overlay files stored in the
 * "overlays" folder of the video location, with each file's thumbnail name, pixel size and type.
 * Add expects the file to be in the folder already, then writes a thumbnail (and, for video, a
 * .pngz animation) and replaces any entry with the same ID. Remove drops an entry and its files,
 * and Check deletes folder files that no entry lists. AddPredefined copies bundled png and gif
 * files in and runs Add on each. Every change loads the whole list, edits it and saves it back.
 */
using System.IO;
using System.Drawing;
using System.Text.Json;
using System.Text.Json.Serialization;
using CSharpFunctionalExtensions;
using Shared;
using Common;
using SkiaSharp;
using User.Interfaces;
using User.Interfaces.Models;
using User.Services.Helpers;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Linq;

namespace User.Services.Repositories;

internal sealed class OverlaysRepository : IOverlaysRepository
{
	private readonly ConfigGeneral config;
	private readonly ILogger<OverlaysRepository> logger;
	private readonly GIF2PNGConverter gif2pngConverter;
	private readonly VideoInfoReader videoInfoReader;

	public OverlaysRepository(ConfigGeneral config, ILogger<OverlaysRepository> logger, GIF2PNGConverter gif2pngConverter, VideoInfoReader videoInfoReader)
	{
		this.config = config;
		this.logger = logger;
		this.gif2pngConverter = gif2pngConverter;
		this.videoInfoReader = videoInfoReader;
	}

	/// <summary>
	/// Deletes files in the overlays folder that no saved overlay item lists, along with their
	/// thumbnails and animation frames.
	/// </summary>
	public void Check()
	{
		// The folder must exist before enumeration, which would otherwise throw on a fresh
		// install.
		if (!Directory.Exists(Path.Combine(this.config.VideoLocation, "overlays")))
			Directory.CreateDirectory(Path.Combine(this.config.VideoLocation, "overlays"));

		var model = Load();

		// Item IDs are the stored file names; lower-casing both sides makes the match ignore case,
		// so an item "AB.png" keeps a file "ab.PNG".
		var data = new HashSet<string>(model.Items.Select(p => p.ID.ToLowerInvariant()).ToArray());

		// Thumbnails, .jpg files and .pngz animations are derived files and are not judged here;
		// they go only with the file they belong to.
		foreach (var path in Directory.EnumerateFiles(Path.Combine(this.config.VideoLocation, "overlays"), "*.*", SearchOption.TopDirectoryOnly).Where(p => !p.EndsWith(".thumb.png", StringComparison.OrdinalIgnoreCase) && !p.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) && !p.EndsWith(".pngz", StringComparison.OrdinalIgnoreCase)).ToArray())
		{
			var fileNameOnly = Path.GetFileName(path).ToLowerInvariant();

			if (data.Contains(fileNameOnly))
				continue;

			try
			{
				this.logger.LogWarning("[{0}] File not in overlays, remove", path);
				File.Delete(path);
			}
			catch (Exception ex)
			{
				this.logger.LogError("[{0}] Error deleting file: {1}", path, ex.Flatten().Message);
			}

			// The thumbnail name swaps the extension, so "x.gif" gives "x.thumb.png"; this delete
			// is tried even if deleting the main file failed.
			var pathThumb = Path.ChangeExtension(path, ".thumb.png");

			try
			{
				this.logger.LogWarning("[{0}] File not in overlays [thumb], remove", pathThumb);
				File.Delete(pathThumb);
			}
			catch (Exception ex)
			{
				this.logger.LogError("[{0}] Error deleting file [thumb]: {1}", pathThumb, ex.Flatten().Message);
			}

			Path.ChangeExtension(path, ".pngz").Delete(this.logger);
			Path.ChangeExtension(path, ".jpg").Delete(this.logger);
		}
	}

	/// <summary>
	/// A missing file, or one holding JSON null, gives an empty list; malformed JSON throws from
	/// the deserializer.
	/// </summary>
	public SOverlays Load()
	{
		var filePath = Path.Combine(this.config.PlaylistPath, "overlays.json");
		if (!File.Exists(filePath))
			return new SOverlays([], null);

		var s = File.ReadAllText(filePath);
		var result = JsonSerializer.Deserialize<SOverlays>(s);

		return result ?? new SOverlays([], null);
	}

	/// <summary>
	/// Creates the folder if needed and overwrites the whole file, indented and with null
	/// properties left out.
	/// </summary>
	public void Save(SOverlays overlays)
	{
		var filePath = Path.Combine(this.config.PlaylistPath, "overlays.json");

		var directoryName = Path.GetDirectoryName(filePath);
		if (!Directory.Exists(directoryName))
			Directory.CreateDirectory(directoryName);

		var s = JsonSerializer.Serialize(overlays, options);
		File.WriteAllText(filePath, s);
	}

	/// <summary>
	/// objectId is the stored file name inside the overlays folder, and fileName is the name kept
	/// in the list. A missing file or a failed thumbnail returns a failure before the list is
	/// touched.
	/// </summary>
	public Result Add(string objectId, string fileName)
	{
		var filePath = Path.Combine(this.config.VideoLocation, "overlays", objectId);

		if (!File.Exists(filePath))
			return Result.Failure("Can't find overlay file");

		// An extension found in SUPPORTED_VIDEO_EXTENSIONS means Video; any other extension is
		// treated as Image. The path is lower-cased before the lookup.
		var type = Consts.SUPPORTED_VIDEO_EXTENSIONS.Contains(Path.GetExtension(filePath.ToLowerInvariant())) ? OverlayType.Video : OverlayType.Image;

		var size = Size.Empty;

		switch (type)
		{
			case OverlayType.Image:
				{
					var data = File.ReadAllBytes(filePath);

					// The thumbnail is made first, so a null result stops before anything is
					// written; the size recorded comes from the full-size decode below.
					var thumb = ImageExtenders.ResizeImageIfRequired(data, new Size(Consts.THUMB_WIDTH, Consts.THUMB_HEIGHT), this.logger);
					if (thumb == null)
						return Result.Failure("Can't make thumbnail");

					using (var bitmap = SKBitmap.Decode(data))
					{
						size = new Size(bitmap.Width, bitmap.Height);
						File.WriteAllBytes(Path.ChangeExtension(filePath, ".thumb.png"), thumb);
					}
				}
				break;
			case OverlayType.Video:
				{
					// The returned name is resolved inside the overlays folder. That frame's
					// dimensions become the size recorded for the video.
					var resultThumbnail = this.videoInfoReader.GenerateThumbnail(filePath);
					if (!resultThumbnail.TryGetValue(out var thumbnailFilePath, out var error))
						return Result.Failure(error);

					var imagePath = Path.Combine(this.config.VideoLocation, "overlays", thumbnailFilePath);

					var data = File.ReadAllBytes(imagePath);

					var thumb = ImageExtenders.ResizeImageIfRequired(data, new Size(Consts.THUMB_WIDTH, Consts.THUMB_HEIGHT), this.logger);
					if (thumb == null)
						return Result.Failure("Can't make thumbnail");

					using (var bitmap = SKBitmap.Decode(data))
					{
						size = new Size(bitmap.Width, bitmap.Height);
						File.WriteAllBytes(Path.ChangeExtension(filePath, ".thumb.png"), thumb);

						var animPath = Path.ChangeExtension(filePath, ".pngz");
						// The .pngz animation is built from the video file itself and sits beside
						// the thumbnail under the same base name.
						this.gif2pngConverter.Convert(filePath, animPath);
					}
				}
				break;
		}

		// Any entry with the same ID is dropped before the new one is appended, so adding again
		// replaces the entry instead of duplicating it. The thumbnail name is stored relative, so
		// "abc.mp4" gives "abc.thumb.png".
		var overlays = Load();
		overlays = overlays with
		{
			Items = [.. overlays.Items.Where(p => p.ID != objectId), new SOverlayItem(objectId, fileName, Path.ChangeExtension(objectId, ".thumb.png"), size.Width, size.Height, null, type) ]
		};

		Save(overlays);
		return Result.Success();
	}

	/// <summary>
	/// An unknown ID succeeds without touching the disk. Each file delete is attempted on its own
	/// and logged on failure, and the shortened list is saved either way.
	/// </summary>
	public Result Remove(string objectId)
	{
		var overlays = Load();
		var item = overlays.Items.FirstOrDefault(p => p.ID == objectId);
		if (item is null)
			return Result.Success();

		overlays = overlays with
		{
			Items = [.. overlays.Items.Where(p => p.ID != objectId)]
		};

		var filePath = Path.Combine(this.config.VideoLocation, "overlays", objectId);

		if (File.Exists(filePath))
		{
			try
			{
				File.Delete(filePath);
			}
			catch (Exception ex)
			{
				this.logger.LogError("[{0}] Can't delete file [{1}]: {2}", objectId, filePath, ex.Flatten().Message);
			}
		}

		Path.ChangeExtension(filePath, ".pngz").Delete(this.logger);
		Path.ChangeExtension(filePath, ".jpg").Delete(this.logger);
		var filePathThumb = Path.ChangeExtension(filePath, ".thumb.png");

		if (File.Exists(filePathThumb))
		{
			try
			{
				File.Delete(filePathThumb);
			}
			catch (Exception ex)
			{
				this.logger.LogError("[{0}] Can't delete file [{1}]: {2}", objectId, filePathThumb, ex.Flatten().Message);
			}
		}

		Save(overlays);
		return Result.Success();
	}
	/// <summary>
	/// A missing bundle folder is logged and counts as success. A bundled file is skipped when an
	/// entry already has its display name, so repeated runs add nothing new. Add failures are only
	/// logged, and the method always reports success.
	/// </summary>
	public Result AddPredefined()
	{
		var path = Path.Combine(Consts.Location, "predefined-overlays");
		if (!Directory.Exists(path))
		{
			this.logger.LogWarning("Predefined overlays directory not found: {0}", path);
			return Result.Success();
		}

		foreach (var image in Directory.EnumerateFiles(path, "*.png", SearchOption.TopDirectoryOnly).Concat(Directory.EnumerateFiles(path, "*.gif", SearchOption.TopDirectoryOnly)))
		{
			var fileNameOnly = Path.GetFileName(image);

			// The list is reloaded on every pass, so a file that Add saved in an earlier pass is
			// seen here.
			var overlays = Load();
			if (overlays.Items.Any(c => c.FileName == fileNameOnly))
				continue;

			// The new ID is a GUID that keeps the source extension, for example "<guid>.gif".
			var objectIdNew = $"{Guid.NewGuid()}{Path.GetExtension(image)}";
			var fileName = Path.Combine(this.config.VideoLocation, "overlays", objectIdNew);

			var directoryName = Path.GetDirectoryName(fileName);
			if(!Directory.Exists(directoryName))
				Directory.CreateDirectory(directoryName);

			File.Copy(image, fileName);
			var resultAdd = Add(objectIdNew, fileNameOnly);
			if(resultAdd.TryGetError(out var error))
				this.logger.LogError("Error adding predefined file {0}: {1}", image, error);
		}

		return Result.Success();
	}

	/// <summary>
	/// Shared by Save: output is indented and null properties are omitted.
	/// </summary>
	private static readonly JsonSerializerOptions options = new JsonSerializerOptions { WriteIndented = true, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };
}
