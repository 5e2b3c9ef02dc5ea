/*
 * Forwards playback commands from posted JSON to the control service: play takes an ID and a
 * position, pause takes only an ID.
 */
using CSharpFunctionalExtensions;
using Microsoft.AspNetCore.Mvc;
using TortaDex.Models;
using User.Interfaces;

namespace TortaDex.Controllers
{
	public class ControlController : BaseApiController
	{
		private readonly IControlService service;
		
		public ControlController(IControlService service) {
			this.service = service;
		}
		
		[HttpPost]
		[Route("play")]
		public async Task<IActionResult> Play([FromBody] JPlayModel m) {
			// Match turns a successful service result into 200 with true, and a failure into the
			// base controller's Error response.
			return await service.Play(m.ID, m.Position).Match<IActionResult>(
				() => {
					return Ok(true);
				},
				Error);
		}
		
		[HttpPost]
		[Route("pause")]
		public async Task<IActionResult> Pause([FromBody] JPauseModel m) {
			return await service.Pause(m.ID).Match<IActionResult>(
				() => {
					return Ok(true);
				},
				Error);
		}
	}
}
