/*
 * Stores the playlist as a whole and updates its volume, enabled item ids, and per-item video or
 * camera settings.
 */
using User.Interfaces.Models;

namespace User.Interfaces;

public interface IPlaylistRepository
{
    SPlaylist Load();
    
    void Save(SPlaylist playlist);

    void Volume(int newValue);

    void ChangeState(string[] enabledIDs);

    void ChangeSetting(string id, JPlaylistVideoSetting m);
    void ChangeSetting(string id, JPlaylistCameraSetting m);
}
