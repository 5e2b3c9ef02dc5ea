/*
 * Manages playlist items: adds files by id, links asynchronously, or RTSP cameras with a play
 * time; deletes and looks items up, where Get and GetNext may return null.
 */
using CSharpFunctionalExtensions;
using User.Interfaces.Models;

namespace User.Interfaces;

public interface IPlaylistService
{
    Result Add(string id, string originalFileName);
    
    Task<Result> Add(string link, PlaylistLinkType linkType);

    Result AddCamera(
        string cameraUrl,
        string cameraName,
        int playTime,
        RTSPStreamInfo streamInfo);

    Task<Result> Delete(string id);

    SPlaylistItem? GetNext(string currentId);

    SPlaylistItem? Get(string id);

    void Check();
}
