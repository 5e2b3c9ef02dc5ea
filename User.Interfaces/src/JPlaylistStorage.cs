/*
 * Exported record of total storage and free space, both held as 64-bit byte counts.
 */
using CSharpFunctionalExtensions;
using Common;
using TypeGen.Core.TypeAnnotations;
using User.Interfaces.Models;

namespace User.Interfaces
{
    [ExportTsInterface]
    public sealed record JPlaylistStorage(long TotalBytes, long FreeSpaceBytes)
    {
    }
}
