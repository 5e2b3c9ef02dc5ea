using System.Linq;
using CSharpFunctionalExtensions;

namespace TortaDex.Controllers
{
	public class PlaylistController : BaseApiController
	{
		private readonly User.Interfaces.IPlaylistService playlistService;
		private readonly User.Interfaces.IPlaylistRepository repo;
		private readonly Common.ConfigGeneral config;
		
		public PlaylistController(User.Interfaces.IPlaylistService playlistService, User.Interfaces.IPlaylistRepository repo, Common.ConfigGeneral config) {
			this.playlistService = playlistService;
			this.repo = repo;
			this.config = config;
		}
		
		[Microsoft.AspNetCore.Mvc.HttpGet]
		[Microsoft.AspNetCore.Mvc.Route("")]
		public User.Interfaces.JPlaylistModel Get([Microsoft.AspNetCore.Mvc.FromServices] User.Services.Helpers.YTQueueDownloader queueDownloader) {
			var result = global::User.Interfaces.JPlaylistModel.From(repo.Load());
			
			// Drive names are compared by exact string, so a location whose root is spelled
			// differently yields no drive and storage reports 0 and 0.
			var videoRoot = System.IO.Path.GetPathRoot(config.VideoLocation);
			var drive = System.IO.DriveInfo.GetDrives().FirstOrDefault(p => p.Name == videoRoot);
			
			return result with
			{
				Items = result.Items.Select(p =>
				{
					// Camera items have no file, so no thumbnail is derived for them.
					if (p.IsCamera) {
						return p;
					}
					
					// Discover thumbnail by filename
					return p with { Thumbnail = p.Thumbnail ?? System.IO.Path.ChangeExtension(p.ID, ".jpg") };
				}).ToArray(),
				
				Storage = (drive != null) ?
					new User.Interfaces.JPlaylistStorage(drive.TotalSize, drive.AvailableFreeSpace) :
					new User.Interfaces.JPlaylistStorage(0, 0),
				
				Downloads = queueDownloader.GetInProgress()
			};
		}
		
		[Microsoft.AspNetCore.Mvc.HttpPost]
		[Microsoft.AspNetCore.Mvc.Route("settings")]
		public Microsoft.AspNetCore.Mvc.IActionResult ChangeSettings(User.Interfaces.JChangeSettingsModel m) {
			var playlist = repo.Load();
			playlist = playlist with
			{
				LoopDisabled = m.LoopDisabled,
				Orientation = m.Orientation
			};
			
			// Load then Save is not atomic, so a concurrent change between them is overwritten.
			repo.Save(playlist);
			return Ok(true);
		}
		
		[Microsoft.AspNetCore.Mvc.HttpPost]
		[Microsoft.AspNetCore.Mvc.Route("changeState")]
		public Microsoft.AspNetCore.Mvc.IActionResult ChangeState(User.Interfaces.JChangeStateModel m) {
			repo.ChangeState(m.ID);
			return Ok();
		}
		
		[Microsoft.AspNetCore.Mvc.HttpDelete]
		[Microsoft.AspNetCore.Mvc.Route("")]
		public async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.IActionResult> Delete(string id) {
			return await playlistService.Delete(id).Match<Microsoft.AspNetCore.Mvc.IActionResult>(
				() => {
					return Ok(true);
				},
				Error);
		}
		
		[Microsoft.AspNetCore.Mvc.HttpGet]
		[Microsoft.AspNetCore.Mvc.Route("next/{id}")]
		[Microsoft.AspNetCore.Mvc.Route("next")]
		public User.Interfaces.JGetNextItemModel Next(string? id) {
			// With no id the route "next" still matches; a null result yields a model with a null
			// ID.
			return new User.Interfaces.JGetNextItemModel(playlistService.GetNext(id)?.ID);
		}
		
		[Microsoft.AspNetCore.Mvc.HttpPost]
		[Microsoft.AspNetCore.Mvc.Route("settings/video")]
		public Microsoft.AspNetCore.Mvc.IActionResult ChangeSettingVideo(string id, [Microsoft.AspNetCore.Mvc.FromBody] User.Interfaces.JPlaylistVideoSetting m) {
			repo.ChangeSetting(id, m);
			return Ok();
		}
		
		[Microsoft.AspNetCore.Mvc.HttpPost]
		[Microsoft.AspNetCore.Mvc.Route("settings/camera")]
		public Microsoft.AspNetCore.Mvc.IActionResult ChangeSettingCamera(string id, [Microsoft.AspNetCore.Mvc.FromBody] User.Interfaces.JPlaylistCameraSetting m) {
			repo.ChangeSetting(id, m);
			return Ok();
		}
	}
}
