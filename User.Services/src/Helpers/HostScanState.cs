using TypeGen.Core.TypeAnnotations;

namespace User.Services.Helpers
{
    /// <summary>
    /// Exported to TypeScript, so renaming or reordering members changes the client values.
    /// </summary>
    [ExportTsEnum]
    public enum HostScanState
    {
        Inaccessible,
        Anonymous,
        BasicAuth,
        DigestAuth,
    }
}
