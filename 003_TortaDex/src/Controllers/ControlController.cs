using CSharpFunctionalExtensions;

namespace TortaDex.Controllers
{
	/// <summary>
	/// Exposes playback control; each action answers true on success or goes through Error with the
	/// service's failure.
	/// </summary>
	public class ControlController : BaseApiController
	{
		private readonly User.Interfaces.IControlService service;
		
		public ControlController(User.Interfaces.IControlService service) {
			this.service = service;
		}
		
		[Microsoft.AspNetCore.Mvc.HttpPost]
		[Microsoft.AspNetCore.Mvc.Route("play")]
		public async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.IActionResult> Play([Microsoft.AspNetCore.Mvc.FromBody] TortaDex.Models.JPlayModel m) {
			// Position is passed straight through, so any range check is the service's job.
			return await service.Play(m.ID, m.Position).Match<Microsoft.AspNetCore.Mvc.IActionResult>(
				() => {
					return Ok(true);
				},
				Error);
		}
		
		[Microsoft.AspNetCore.Mvc.HttpPost]
		[Microsoft.AspNetCore.Mvc.Route("pause")]
		public async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.IActionResult> Pause([Microsoft.AspNetCore.Mvc.FromBody] TortaDex.Models.JPauseModel m) {
			return await service.Pause(m.ID).Match<Microsoft.AspNetCore.Mvc.IActionResult>(
				() => {
					return Ok(true);
				},
				Error);
		}
	}
}
