using CSharpFunctionalExtensions;

namespace TortaDex.Controllers
{
	/// <summary>
	/// Lists attached external drives and starts or cancels copies from them.
	/// </summary>
	public class ExternalStorageController : BaseApiController
	{
		private readonly User.Interfaces.IExternalStorageRepository externalStorage;
		
		public ExternalStorageController(User.Interfaces.IExternalStorageRepository externalStorage) {
			this.externalStorage = externalStorage;
		}
		
		[Microsoft.AspNetCore.Mvc.HttpGet]
		[Microsoft.AspNetCore.Mvc.Route("")]
		public User.Interfaces.Models.JExternalStorages Get() {
			return externalStorage.Get();
		}
		
		[Microsoft.AspNetCore.Mvc.HttpPost]
		[Microsoft.AspNetCore.Mvc.Route("copy")]
		public Microsoft.AspNetCore.Mvc.IActionResult Copy([Microsoft.AspNetCore.Mvc.FromBody] User.Interfaces.Models.JExternalStorageItemCopyCommand m) {
			// Copy is synchronous from the controller's side; it answers as soon as the repository
			// returns its result.
			return externalStorage.Copy(m).Match<Microsoft.AspNetCore.Mvc.IActionResult>(
				() => {
					return Ok(true);
				},
				Error);
		}
		
		[Microsoft.AspNetCore.Mvc.HttpPost]
		[Microsoft.AspNetCore.Mvc.Route("cancel")]
		public Microsoft.AspNetCore.Mvc.IActionResult Cancel([Microsoft.AspNetCore.Mvc.FromBody] User.Interfaces.Models.JExternalStorageItemCopyCommand m) {
			// Cancel takes the same command shape as Copy so the client can identify the item the
			// same way.
			return externalStorage.Cancel(m).Match<Microsoft.AspNetCore.Mvc.IActionResult>(
				() => {
					return Ok(true);
				},
				Error);
		}
	}
}
