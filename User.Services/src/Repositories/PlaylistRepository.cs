/*
 * Reads and writes playlist.json under the configured playlist path, and offers load-change-save
 * updates for volume, item enablement and per-item video or camera settings. Each update method
 * holds one static lock, shared by every instance, for its whole load-change-save, so two such
 * updates in this process can't interleave. Load and Save themselves take no lock.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using Common;
using User.Interfaces;
using User.Interfaces.Models;

namespace User.Services.Repositories;

internal sealed class PlaylistRepository : IPlaylistRepository
{
	private readonly ConfigGeneral config;

	public PlaylistRepository(ConfigGeneral config)
	{
		this.config = config;
	}

	public SPlaylist Load()
	{
		var filePath = Path.Combine(this.config.PlaylistPath, "playlist.json");
		// A missing or null file falls back to an empty playlist with horizontal orientation.
		if (!File.Exists(filePath))
			return new SPlaylist([], false, 0, null, PlayOrientation.Horizontal);

		var s = File.ReadAllText(filePath);
		var result = JsonSerializer.Deserialize<SPlaylist>(s);

		return result ?? new SPlaylist([], false, 0, null, PlayOrientation.Horizontal);
	}

	public void Save(SPlaylist playlist)
	{
		var filePath = Path.Combine(this.config.PlaylistPath, "playlist.json");

		var directoryName = Path.GetDirectoryName(filePath);
		if (!Directory.Exists(directoryName))
			Directory.CreateDirectory(directoryName);

		var s = JsonSerializer.Serialize(playlist, options);
		File.WriteAllText(filePath, s);
	}

	private static readonly Lock lck = new Lock();
	public void Volume(int newValue)
	{
		using (lck.EnterScope())
		{
			var playlist = Load();
			playlist = playlist with { Volume = newValue };

			Save(playlist);
		}
	}

	/// <summary>
	/// Every item whose ID is absent from enabledIDs becomes disabled, so an empty array disables
	/// all items; IDs that match no item are ignored.
	/// </summary>
	public void ChangeState(string[] enabledIDs)
	{
		using (lck.EnterScope())
		{
			var playlist = Load();

			playlist = playlist with
			{
				Items = [.. playlist.Items.Select(p => p with { Disabled = !enabledIDs.Contains(p.ID) })]
			};

			Save(playlist);
		}
	}
	public void ChangeSetting(string id, JPlaylistVideoSetting m)
	{
		using (lck.EnterScope())
		{
			var playlist = Load();

			// An unknown ID returns without saving. A found item is replaced in the loaded array,
			// and that array is then saved.
			var index = Array.FindIndex(playlist.Items, i => i.ID == id);

			if (index < 0)
				return;

			playlist.Items[index] = playlist.Items[index] with
			{
				AttachedOverlayID = m.OverlayID,
				OverlayAnimation = m.OverlayAnimation
			};

			Save(playlist);
		}
	}

	public void ChangeSetting(string id, JPlaylistCameraSetting m)
	{
		using (lck.EnterScope())
		{
			var playlist = Load();

			var index = Array.FindIndex(playlist.Items, i => i.ID == id);

			if (index < 0)
				return;

			// A null Duration stores the default of Duration's type instead of keeping the old
			// value.
			playlist.Items[index] = playlist.Items[index] with
			{
				Duration = m.Duration ?? default,
				AttachedOverlayID = m.OverlayID
			};

			Save(playlist);
		}
	}

	private static readonly JsonSerializerOptions options = new JsonSerializerOptions { WriteIndented = true, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };
}
