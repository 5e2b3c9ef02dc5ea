using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;

namespace TortaDex.Controllers
{
	public class OverlaysController : BaseApiController
	{
		private readonly Common.ConfigGeneral config;
		private readonly Microsoft.Extensions.Logging.ILogger<OverlaysController> logger;
		private readonly User.Interfaces.IOverlaysRepository overlaysRepository;
		
		public OverlaysController(Common.ConfigGeneral config, Microsoft.Extensions.Logging.ILogger<OverlaysController> logger, User.Interfaces.IOverlaysRepository overlaysRepository) {
			this.config = config;
			this.logger = logger;
			this.overlaysRepository = overlaysRepository;
		}
		
		[Microsoft.AspNetCore.Mvc.HttpPost]
		[Microsoft.AspNetCore.Mvc.Route("upload")]
		public async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.IActionResult> Upload() {
			foreach (Microsoft.AspNetCore.Http.IFormFile file in Request.Form.Files) {
				string newObjectId = $"{System.Guid.NewGuid()}{System.IO.Path.GetExtension(file.FileName)}";
				// Overlays live in an "overlays" subfolder of the video location, created on first
				// upload.
				string newFileName = System.IO.Path.Combine(config.VideoLocation, "overlays", newObjectId);
				string dirName = System.IO.Path.GetDirectoryName(newFileName);
				if (!System.IO.Directory.Exists(dirName)) {
					System.IO.Directory.CreateDirectory(dirName);
				}
				
				using (System.IO.Stream incomingFileStream = file.OpenReadStream()) {
					// CreateNew fails rather than overwriting if the generated name already
					// exists.
					using (System.IO.FileStream fs = new System.IO.FileStream(newFileName, System.IO.FileMode.CreateNew, System.IO.FileAccess.Write, System.IO.FileShare.None)) {
						await incomingFileStream.CopyToAsync(fs, HttpContext.RequestAborted);
						fs.Close();
					}
				}
				
				// Stops at the first repository error; files uploaded before it in the same
				// request remain stored and registered.
				overlaysRepository.Add(newObjectId, System.IO.Path.GetFileName(file.FileName)).TryGetError(out var error);
				
				if (error != null) {
					logger.LogError("Error adding file {0}: {1}", file.FileName, error);
					return Error(error);
				}
			}
			
			// Unlike video upload, this returns no list of the new ids.
			return Ok();
		}
		
		[Microsoft.AspNetCore.Mvc.HttpGet]
		[Microsoft.AspNetCore.Mvc.Route("")]
		public User.Interfaces.JOverlaysModel Get() {
			return global::User.Interfaces.JOverlaysModel.From(overlaysRepository.Load());
		}
		
		[Microsoft.AspNetCore.Mvc.HttpDelete]
		[Microsoft.AspNetCore.Mvc.Route("{id}")]
		public Microsoft.AspNetCore.Mvc.IActionResult Remove(string id) {
			return overlaysRepository.Remove(id).Match<Microsoft.AspNetCore.Mvc.IActionResult>(
				() => {
					return Ok(true);
				},
				Error);
		}
		
		[Microsoft.AspNetCore.Mvc.HttpPost]
		[Microsoft.AspNetCore.Mvc.Route("add-predefined")]
		public Microsoft.AspNetCore.Mvc.IActionResult AddPredefined() {
			return overlaysRepository.AddPredefined().Match<Microsoft.AspNetCore.Mvc.IActionResult>(
				() => {
					return Ok(true);
				},
				Error);
		}
	}
}
