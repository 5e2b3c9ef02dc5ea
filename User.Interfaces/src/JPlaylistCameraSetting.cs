/*
 * Exported record whose overlay ID and duration are both marked optional in the generated
 * TypeScript interface.
 */
using CSharpFunctionalExtensions;
using Common;
using TypeGen.Core.TypeAnnotations;
using User.Interfaces.Models;

namespace User.Interfaces
{
    [ExportTsInterface]
    public sealed record JPlaylistCameraSetting([property: TsOptional] string OverlayID, [property: TsOptional] int? Duration)
    {
    }
}
