namespace TortaDex.Controllers
{
	[Microsoft.AspNetCore.Mvc.ApiController]
	[Microsoft.AspNetCore.Mvc.Route("api/[controller]")]
	public abstract class BaseApiController : Microsoft.AspNetCore.Mvc.ControllerBase
	{
		/// <summary>
		/// The failure branch of every Match: 400 with the message.
		/// </summary>
		protected Microsoft.AspNetCore.Mvc.IActionResult Error(string message) {
			return BadRequest(message);
		}
	}
}
