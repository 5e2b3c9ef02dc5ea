using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;

namespace TortaDex.Controllers
{
	public class FilesController : BaseApiController
	{
		private readonly Common.ConfigGeneral config;
		private readonly Microsoft.Extensions.Logging.ILogger<FilesController> logger;
		private readonly User.Interfaces.IPlaylistService playlistService;
		
		public FilesController(Common.ConfigGeneral config, Microsoft.Extensions.Logging.ILogger<FilesController> logger, User.Interfaces.IPlaylistService playlistService) {
			this.config = config;
			this.logger = logger;
			this.playlistService = playlistService;
		}
		
		[Microsoft.AspNetCore.Mvc.HttpPost]
		[Microsoft.AspNetCore.Mvc.Route("upload")]
		public async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.IActionResult> Upload() {
			System.Collections.Generic.List<User.Interfaces.JPlaylistAddItemModel> result = new System.Collections.Generic.List<User.Interfaces.JPlaylistAddItemModel>();
			foreach (Microsoft.AspNetCore.Http.IFormFile file in Request.Form.Files) {
				// A fresh GUID name keeps two uploads with the same original name from colliding;
				// only the extension of the client name is kept.
				string newObjectId = $"{System.Guid.NewGuid()}{System.IO.Path.GetExtension(file.FileName)}";
				string newFileName = System.IO.Path.Combine(config.VideoLocation, newObjectId);
				
				using (System.IO.Stream incomingFileStream = file.OpenReadStream()) {
					// CreateNew throws if the file exists, so a GUID clash fails instead of
					// overwriting.
					using (System.IO.FileStream fs = new System.IO.FileStream(newFileName, System.IO.FileMode.CreateNew, System.IO.FileAccess.Write, System.IO.FileShare.None)) {
						await incomingFileStream.CopyToAsync(fs, HttpContext.RequestAborted);
						fs.Close();
					}
				}
				
				// If adding to the playlist fails, the file already written stays on disk and
				// earlier files in the same request stay added.
				playlistService.Add(newObjectId, System.IO.Path.GetFileName(file.FileName)).TryGetError(out var error);
				
				if (error != null) {
					logger.LogError("Error adding file {0}: {1}", file.FileName, error);
					return Error(error);
				}
				
				// Only the bare file name from the client is stored, dropping any directory part
				// it sent.
				result.Add(new User.Interfaces.JPlaylistAddItemModel(newObjectId, System.IO.Path.GetFileName(file.FileName)));
			}
			
			return Ok(result);
		}
		
		[Microsoft.AspNetCore.Mvc.HttpPost]
		[Microsoft.AspNetCore.Mvc.Route("upload/url")]
		public Microsoft.AspNetCore.Mvc.IActionResult UploadUrl([Microsoft.AspNetCore.Mvc.FromBody] User.Interfaces.Models.JDownloadItem m, [Microsoft.AspNetCore.Mvc.FromServices] User.Services.Helpers.YTQueueDownloader queueDownloader) {
			// Enqueue returns false when the URL is already queued, which is reported as an error
			// rather than a second download.
			var result = queueDownloader.Enqueue(m.Url);
			if (!result) {
				return Error("URL is already in the download queue");
			}
			
			return Ok(true);
		}
		
		[Microsoft.AspNetCore.Mvc.HttpPost]
		[Microsoft.AspNetCore.Mvc.Route("upload/url/cancel")]
		public Microsoft.AspNetCore.Mvc.IActionResult UploadUrlCancel([Microsoft.AspNetCore.Mvc.FromBody] User.Interfaces.Models.JDownloadItem m, [Microsoft.AspNetCore.Mvc.FromServices] User.Services.Helpers.YTQueueDownloader queueDownloader) {
			var result = queueDownloader.Cancel(m.Url);
			if (!result) {
				return Error("URL can't found in collection");
			}
			
			return Ok(true);
		}
		
		[Microsoft.AspNetCore.Mvc.HttpPost]
		[Microsoft.AspNetCore.Mvc.Route("addlink")]
		public async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.IActionResult> AddLink([Microsoft.AspNetCore.Mvc.FromBody] TortaDex.Models.JAddLinkModel m, [Microsoft.AspNetCore.Mvc.FromServices] User.Interfaces.IPlaylistRepository playlistRepository) {
			return await playlistService.Add(m.Link, m.Type).Match<Microsoft.AspNetCore.Mvc.IActionResult>(
				() => {
					return Ok(true);
				},
				Error);
		}
		
		[Microsoft.AspNetCore.Mvc.HttpGet]
		[Microsoft.AspNetCore.Mvc.Route("/files/{id}")]
		public Microsoft.AspNetCore.Mvc.IActionResult Get(string id) {
			// An empty video location falls back to the working directory so the containment check
			// still has a full base path.
			var basePath = System.IO.Path.GetFullPath(string.IsNullOrEmpty(config.VideoLocation) ? "." : config.VideoLocation);
			var path = System.IO.Path.GetFullPath(System.IO.Path.Combine(basePath, id));
			logger.LogInformation("[{0}] {1}", id, HttpContext.Request.Headers.Range);
			
			// Ids such as "../x" or rooted paths resolve outside the base folder and are answered
			// as not found, as are ids with no file.
			if (!IsInsideFolder(basePath, path) || !System.IO.File.Exists(path)) {
				return NotFound();
			}
			
			var stream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
			// The stream is handed to the result, which disposes it after sending; every file is
			// labelled video/mp4 regardless of extension.
			return File(stream, "video/mp4", id);
		}
		
		/// <summary>
		/// True only for a path strictly below basePath; the base folder itself ("."), its parent
		/// and anything on another root are rejected.
		/// </summary>
		private static bool IsInsideFolder(string basePath, string fullPath) {
			var relative = System.IO.Path.GetRelativePath(basePath, fullPath);
			return relative != "."
				&& relative != ".."
				&& !relative.StartsWith(".." + System.IO.Path.DirectorySeparatorChar)
				&& !relative.StartsWith(".." + System.IO.Path.AltDirectorySeparatorChar)
				&& !System.IO.Path.IsPathRooted(relative);
		}
	}
}
