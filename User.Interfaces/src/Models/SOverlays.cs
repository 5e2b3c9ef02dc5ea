/*
 * Holds overlay items and an optional library identifier, exported to TypeScript.
 */
using JetBrains.Annotations;
using TypeGen.Core.TypeAnnotations;

namespace User.Interfaces.Models {
    [ExportTsInterface]
    public sealed record SOverlays([UsedImplicitly] SOverlayItem[] Items, [UsedImplicitly] Guid? LibraryUID);
}
