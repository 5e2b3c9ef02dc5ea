/*
 * Playlist record pairing an identifier with videos, overlays and state.
 */
using System;

namespace User.Services.Services
{
    /// <summary>
    /// Generated equality compares the two arrays by reference, not contents.
    /// </summary>
    public sealed record DPlaylist(Guid UID, DVideoItem[] Videos, DOverlayItem[] Overlays, DPlaylistState State) { }

}
