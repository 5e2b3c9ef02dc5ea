/*
 * Reads and edits the stored playlist. Reads go through the repository's Load and add thumbnails,
 * disk space and active downloads. Setting changes either load, modify and save the whole playlist
 * or hand a single item's setting to the repository. Deleting an item and picking the next one go
 * through the playlist service.
 */
using System.Linq;
using CSharpFunctionalExtensions;
using Common;
using Microsoft.AspNetCore.Mvc;
using User.Interfaces;
using User.Services.Helpers;

namespace TortaDex.Controllers
{
	public class PlaylistController : BaseApiController
	{
		private readonly IPlaylistService playlistService;
		private readonly IPlaylistRepository repo;
		private readonly ConfigGeneral config;
		
		public PlaylistController(IPlaylistService playlistService, IPlaylistRepository repo, ConfigGeneral config) {
			this.playlistService = playlistService;
			this.repo = repo;
			this.config = config;
		}
		
		[HttpGet]
		[Route("")]
		public JPlaylistModel Get([FromServices] YTQueueDownloader queueDownloader) {
			var result = JPlaylistModel.From(repo.Load());
			
			// The drive is matched by name against the root of VideoLocation; a relative location
			// has an empty root, matches no drive and reports storage as 0 and 0.
			var videoRoot = Path.GetPathRoot(config.VideoLocation);
			var drive = DriveInfo.GetDrives().FirstOrDefault(p => p.Name == videoRoot);
			
			return result with
			{
				Items = result.Items.Select(p =>
				{
					// Camera items pass through unchanged; other items without a thumbnail get
					// their ID with a .jpg extension, so abc.mp4 maps to abc.jpg.
					if (p.IsCamera) {
						return p;
					}
					
					// Discover thumbnail by filename
					return p with { Thumbnail = p.Thumbnail ?? Path.ChangeExtension(p.ID, ".jpg") };
				}).ToArray(),
				
				Storage = (drive != null) ?
					new JPlaylistStorage(drive.TotalSize, drive.AvailableFreeSpace) :
					new JPlaylistStorage(0, 0),
				
				Downloads = queueDownloader.GetInProgress()
			};
		}
		
		[HttpPost]
		[Route("settings")]
		public IActionResult ChangeSettings(JChangeSettingsModel m) {
			var playlist = repo.Load();
			// The record copy keeps every other playlist field; only loop and orientation come
			// from the request before the whole playlist is saved back.
			playlist = playlist with
			{
				LoopDisabled = m.LoopDisabled,
				Orientation = m.Orientation
			};
			
			repo.Save(playlist);
			return Ok(true);
		}
		
		[HttpPost]
		[Route("changeState")]
		public IActionResult ChangeState(JChangeStateModel m) {
			repo.ChangeState(m.ID);
			return Ok();
		}
		
		[HttpDelete]
		[Route("")]
		public async Task<IActionResult> Delete(string id) {
			// The id comes from the query string, since this route has no placeholder for it.
			return await playlistService.Delete(id).Match<IActionResult>(
				() => {
					return Ok(true);
				},
				Error);
		}
		
		[HttpGet]
		[Route("next/{id}")]
		[Route("next")]
		public JGetNextItemModel Next(string? id) {
			// Both routes reach this action, so id is null for plain next; a null item from
			// GetNext gives a null ID in the response.
			return new JGetNextItemModel(playlistService.GetNext(id)?.ID);
		}
		
		[HttpPost]
		[Route("settings/video")]
		public IActionResult ChangeSettingVideo(string id, [FromBody] JPlaylistVideoSetting m) {
			// The item id is read from the query string and the setting from the posted body.
			repo.ChangeSetting(id, m);
			return Ok();
		}
		
		[HttpPost]
		[Route("settings/camera")]
		public IActionResult ChangeSettingCamera(string id, [FromBody] JPlaylistCameraSetting m) {
			repo.ChangeSetting(id, m);
			return Ok();
		}
	}
}
