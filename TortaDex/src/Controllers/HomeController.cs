/*
 * Serves index.html from the web root as HTML, reading the whole file into memory on each request
 * and answering 404 when it is missing.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;

namespace TortaDex.Controllers
{
	public class HomeController : Controller
	{
		private readonly IWebHostEnvironment env;
		
		public HomeController(IWebHostEnvironment env) {
			this.env = env;
		}
		
		public IActionResult Index() {
			var file = Path.Combine(env.WebRootPath, "index.html");
			if (!System.IO.File.Exists(file)) {
				return NotFound();
			}
			
			return new FileContentResult(System.IO.File.ReadAllBytes(file), "text/html");
		}
	}
}
