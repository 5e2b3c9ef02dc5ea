using Microsoft.AspNetCore.Mvc;

namespace TortaDex.Controllers
{
	[ApiController]
	[Route("api/[controller]")]
	public abstract class BaseApiController : ControllerBase
	{
		/// <summary>
		/// The failure branch of every Match: 400 with the message.
		/// </summary>
		protected IActionResult Error(string message) {
			return BadRequest(message);
		}
	}
}
