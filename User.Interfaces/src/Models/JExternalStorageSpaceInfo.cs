/*
 * Record exported to TypeScript by TypeGen, giving one external storage location's path, label,
 * total and free space.
 */
using TypeGen.Core.TypeAnnotations;

namespace User.Interfaces.Models {
    [ExportTsInterface]
    public sealed record JExternalStorageSpaceInfo(
        string Path,
        string Label,
        long TotalSize,
        long AvailableFreeSpace
    );
}
