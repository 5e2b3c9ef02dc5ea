namespace TortaDex.Controllers
{
	public class HomeController : Microsoft.AspNetCore.Mvc.Controller
	{
		private readonly Microsoft.AspNetCore.Hosting.IWebHostEnvironment env;
		
		public HomeController(Microsoft.AspNetCore.Hosting.IWebHostEnvironment env) {
			this.env = env;
		}
		
		/// <summary>
		/// Serves the single page app's index.html, or 404 when the web root has none.
		/// </summary>
		public Microsoft.AspNetCore.Mvc.IActionResult Index() {
			var file = System.IO.Path.Combine(env.WebRootPath, "index.html");
			if (!System.IO.File.Exists(file)) {
				return NotFound();
			}
			
			// The whole file is read on each request, so edits to index.html show without restart.
			return new Microsoft.AspNetCore.Mvc.FileContentResult(System.IO.File.ReadAllBytes(file), "text/html");
		}
	}
}
