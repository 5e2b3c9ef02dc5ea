/*
 * Describes a download by its URL and an optional progress value, exported to TypeScript.
 */
using JetBrains.Annotations;
using TypeGen.Core.TypeAnnotations;

namespace User.Interfaces.Models {
    [ExportTsInterface]
    public sealed record JDownloadItem([UsedImplicitly] string Url, [UsedImplicitly] int? Progress);
}
