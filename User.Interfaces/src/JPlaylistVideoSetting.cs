/*
 * Exported record whose overlay ID is optional in TypeScript, while the overlay animation stays
 * required.
 */
using CSharpFunctionalExtensions;
using Common;
using TypeGen.Core.TypeAnnotations;
using User.Interfaces.Models;

namespace User.Interfaces
{
    [ExportTsInterface]
    public sealed record JPlaylistVideoSetting([property: TsOptional] string OverlayID, OverlayAnimate OverlayAnimation)
    {
    }
}
