/*
 * Saves uploaded videos under the configured video folder, queues URL downloads, adds links to the
 * playlist and streams stored files back. Each upload gets a fresh GUID-based name that keeps the
 * client's extension, and that name is the ID registered with the playlist service and returned to
 * the caller. The download queue is a YTQueueDownloader supplied to each action that needs it.
 */
using CSharpFunctionalExtensions;
using Common;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using TortaDex.Models;
using User.Interfaces;
using User.Interfaces.Models;
using User.Services.Helpers;

namespace TortaDex.Controllers
{
	public class FilesController : BaseApiController
	{
		private readonly ConfigGeneral config;
		private readonly ILogger<FilesController> logger;
		private readonly IPlaylistService playlistService;
		
		public FilesController(ConfigGeneral config, ILogger<FilesController> logger, IPlaylistService playlistService) {
			this.config = config;
			this.logger = logger;
			this.playlistService = playlistService;
		}
		
		[HttpPost]
		[Route("upload")]
		public async Task<IActionResult> Upload() {
			List<JPlaylistAddItemModel> result = new List<JPlaylistAddItemModel>();
			foreach (IFormFile file in Request.Form.Files) {
				// A file sent as clip.mp4 is stored as a new GUID followed by .mp4, so only the
				// extension of the client's name survives.
				string newObjectId = $"{Guid.NewGuid()}{Path.GetExtension(file.FileName)}";
				string newFileName = Path.Combine(config.VideoLocation, newObjectId);
				
				using (Stream incomingFileStream = file.OpenReadStream()) {
					// CreateNew makes the write throw rather than overwrite if the name already
					// exists, and the copy is cancelled if the client aborts the request.
					using (FileStream fs = new FileStream(newFileName, FileMode.CreateNew, FileAccess.Write, FileShare.None)) {
						await incomingFileStream.CopyToAsync(fs, HttpContext.RequestAborted);
						fs.Close();
					}
				}
				
				// Path.GetFileName drops any folder part of the client's name before it is stored
				// as the display name. If Add fails, the loop stops here: files handled earlier
				// stay saved and added, and this file stays on disk.
				playlistService.Add(newObjectId, Path.GetFileName(file.FileName)).TryGetError(out var error);
				
				if (error != null) {
					logger.LogError("Error adding file {0}: {1}", file.FileName, error);
					return Error(error);
				}
				
				result.Add(new JPlaylistAddItemModel(newObjectId, Path.GetFileName(file.FileName)));
			}
			
			return Ok(result);
		}
		
		[HttpPost]
		[Route("upload/url")]
		public IActionResult UploadUrl([FromBody] JDownloadItem m, [FromServices] YTQueueDownloader queueDownloader) {
			// Enqueue returns false for a URL that is already queued, and that case is answered as
			// an error.
			var result = queueDownloader.Enqueue(m.Url);
			if (!result) {
				return Error("URL is already in the download queue");
			}
			
			return Ok(true);
		}
		
		[HttpPost]
		[Route("upload/url/cancel")]
		public IActionResult UploadUrlCancel([FromBody] JDownloadItem m, [FromServices] YTQueueDownloader queueDownloader) {
			var result = queueDownloader.Cancel(m.Url);
			if (!result) {
				return Error("URL can't found in collection");
			}
			
			return Ok(true);
		}
		
		[HttpPost]
		[Route("addlink")]
		public async Task<IActionResult> AddLink([FromBody] JAddLinkModel m, [FromServices] IPlaylistRepository playlistRepository) {
			return await playlistService.Add(m.Link, m.Type).Match<IActionResult>(
				() => {
					return Ok(true);
				},
				Error);
		}
		
		/// <summary>
		/// The leading slash in the route makes it absolute, so this action is served at
		/// /files/{id} whatever the controller's route prefix is.
		/// </summary>
		[HttpGet]
		[Route("/files/{id}")]
		public IActionResult Get(string id) {
			// An empty VideoLocation falls back to the working folder, and GetFullPath resolves
			// any .. segments so the containment check sees the real target.
			var basePath = Path.GetFullPath(string.IsNullOrEmpty(config.VideoLocation) ? "." : config.VideoLocation);
			var path = Path.GetFullPath(Path.Combine(basePath, id));
			logger.LogInformation("[{0}] {1}", id, HttpContext.Request.Headers.Range);
			
			// Ids such as "../x" or rooted paths resolve outside the base folder and are answered
			// as not found, as are ids with no file.
			if (!IsInsideFolder(basePath, path) || !System.IO.File.Exists(path)) {
				return NotFound();
			}
			
			var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
			// The response is always labelled video/mp4 whatever the file type, and the id doubles
			// as the download name; the file result disposes the stream after sending.
			return File(stream, "video/mp4", id);
		}
		
		/// <summary>
		/// With base /videos: /videos/a.mp4 gives a relative path of a.mp4 and passes; /videos
		/// itself gives . and fails; /etc/x gives ../etc/x and fails. A target on another drive
		/// comes back as a rooted path and fails.
		/// </summary>
		private static bool IsInsideFolder(string basePath, string fullPath) {
			var relative = Path.GetRelativePath(basePath, fullPath);
			return relative != "."
				&& relative != ".."
				&& !relative.StartsWith(".." + Path.DirectorySeparatorChar)
				&& !relative.StartsWith(".." + Path.AltDirectorySeparatorChar)
				&& !Path.IsPathRooted(relative);
		}
	}
}
