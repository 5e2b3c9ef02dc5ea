/*
 * Immutable record pairing two Guids, an item UID and a LibraryUID, compared by value.
 */
namespace User.Interfaces.Models
{
    public sealed record SItemRemote(Guid UID, Guid LibraryUID);
}
