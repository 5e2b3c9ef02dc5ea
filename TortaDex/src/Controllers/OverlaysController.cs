/*
 * Manages overlay files. Uploads are saved with GUID-based names under an overlays subfolder of
 * the video folder and registered with the overlays repository. The same repository backs listing,
 * removal by ID and adding a predefined set, and each result is mapped to 200 or to the base
 * controller's Error response.
 */
using CSharpFunctionalExtensions;
using Common;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using User.Interfaces;

namespace TortaDex.Controllers
{
	public class OverlaysController : BaseApiController
	{
		private readonly ConfigGeneral config;
		private readonly ILogger<OverlaysController> logger;
		private readonly IOverlaysRepository overlaysRepository;
		
		public OverlaysController(ConfigGeneral config, ILogger<OverlaysController> logger, IOverlaysRepository overlaysRepository) {
			this.config = config;
			this.logger = logger;
			this.overlaysRepository = overlaysRepository;
		}
		
		[HttpPost]
		[Route("upload")]
		public async Task<IActionResult> Upload() {
			foreach (IFormFile file in Request.Form.Files) {
				string newObjectId = $"{Guid.NewGuid()}{Path.GetExtension(file.FileName)}";
				string newFileName = Path.Combine(config.VideoLocation, "overlays", newObjectId);
				string dirName = Path.GetDirectoryName(newFileName);
				// CreateDirectory also builds any missing parent folders, so the first overlay
				// upload works before the overlays folder exists.
				if (!Directory.Exists(dirName)) {
					Directory.CreateDirectory(dirName);
				}
				
				using (Stream incomingFileStream = file.OpenReadStream()) {
					using (FileStream fs = new FileStream(newFileName, FileMode.CreateNew, FileAccess.Write, FileShare.None)) {
						await incomingFileStream.CopyToAsync(fs, HttpContext.RequestAborted);
						fs.Close();
					}
				}
				
				// As with playlist uploads, a failed Add stops the loop and returns an error,
				// while overlays handled earlier stay added.
				overlaysRepository.Add(newObjectId, Path.GetFileName(file.FileName)).TryGetError(out var error);
				
				if (error != null) {
					logger.LogError("Error adding file {0}: {1}", file.FileName, error);
					return Error(error);
				}
			}
			
			// Success returns an empty 200 with no list of the new IDs.
			return Ok();
		}
		
		[HttpGet]
		[Route("")]
		public JOverlaysModel Get() {
			// From converts the repository's loaded state into the response model.
			return JOverlaysModel.From(overlaysRepository.Load());
		}
		
		[HttpDelete]
		[Route("{id}")]
		public IActionResult Remove(string id) {
			return overlaysRepository.Remove(id).Match<IActionResult>(
				() => {
					return Ok(true);
				},
				Error);
		}
		
		[HttpPost]
		[Route("add-predefined")]
		public IActionResult AddPredefined() {
			return overlaysRepository.AddPredefined().Match<IActionResult>(
				() => {
					return Ok(true);
				},
				Error);
		}
	}
}
