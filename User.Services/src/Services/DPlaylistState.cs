namespace User.Services.Services
{
    /// <summary>
    /// Attachment state of a playlist.
    /// </summary>
    public enum DPlaylistState
    {
        OK,
        Detached,
        NoLibrary,
    }
}
