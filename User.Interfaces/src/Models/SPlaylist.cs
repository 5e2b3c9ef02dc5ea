/*
 * Immutable playlist settings: items, loop flag, volume, optional library Guid and orientation.
 */
namespace User.Interfaces.Models
{
    /// <summary>
    /// Record equality compares Items by array reference, not by element contents.
    /// </summary>
    public sealed record SPlaylist(
        SPlaylistItem[] Items,
        bool LoopDisabled,
        int Volume,
        Guid? LibraryUID,
        PlayOrientation Orientation
    );
}
