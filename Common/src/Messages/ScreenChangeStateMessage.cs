/*
 * Immutable record describing a screen's playback state, exported by TypeGen as a TypeScript
 * interface with Duration optional.
 */
using TypeGen.Core.TypeAnnotations;

namespace Common;

[ExportTsInterface]
public sealed record ScreenChangeStateMessage(string ID, bool State, double CurrentTime, [property: TsOptional] double? Duration, int Volume = 100)
{
    public override string ToString() => $"[{ID}] {State}, CurrentTime={CurrentTime:F1} sec, Duration={Duration:F1} sec";
}
