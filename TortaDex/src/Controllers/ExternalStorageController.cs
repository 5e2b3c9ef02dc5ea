/*
 * Exposes the external storage repository over HTTP: one listing read, plus copy and cancel
 * commands that share a single command body.
 */
using CSharpFunctionalExtensions;
using Microsoft.AspNetCore.Mvc;
using User.Interfaces;
using User.Interfaces.Models;

namespace TortaDex.Controllers
{
	public class ExternalStorageController : BaseApiController
	{
		private readonly IExternalStorageRepository externalStorage;
		
		public ExternalStorageController(IExternalStorageRepository externalStorage) {
			this.externalStorage = externalStorage;
		}
		
		[HttpGet]
		[Route("")]
		public JExternalStorages Get() {
			// The repository result is returned directly and serialized as the response body.
			return externalStorage.Get();
		}
		
		[HttpPost]
		[Route("copy")]
		public IActionResult Copy([FromBody] JExternalStorageItemCopyCommand m) {
			return externalStorage.Copy(m).Match<IActionResult>(
				() => {
					return Ok(true);
				},
				Error);
		}
		
		[HttpPost]
		[Route("cancel")]
		public IActionResult Cancel([FromBody] JExternalStorageItemCopyCommand m) {
			// Cancel takes the same command shape as Copy; success answers true, and a failure
			// goes to Error.
			return externalStorage.Cancel(m).Match<IActionResult>(
				() => {
					return Ok(true);
				},
				Error);
		}
	}
}
