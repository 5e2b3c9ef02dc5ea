/*
 * Immutable records that TypeGen exports as TypeScript interfaces, so the playlist item,
 * next-item, state-change and settings shapes stay the same on both sides; properties marked
 * TsOptional become optional fields in the generated TypeScript.
 */
using TypeGen.Core.TypeAnnotations;
using User.Interfaces.Models;

namespace User.Interfaces {
    [ExportTsInterface]
    public sealed record JPlaylistItemModel
    (
        string ID,
        string FileName,

        [property: TsOptional]
        string? Thumbnail,
        long Length,
        DateTime Added,
        int Width,
        int Height,
        double Duration,
        bool Disabled,
        bool IsCamera,

        [property: TsOptional]
        string? AttachedOverlayID,
        OverlayAnimate OverlayAnimation
    );

    [ExportTsInterface]
    public sealed record JGetNextItemModel
    (
        [property: TsOptional]
        string? NextID
    ) {
        /// <summary>
        /// TsIgnore keeps Empty out of the TypeScript output, and each read builds a new instance;
        /// the cast to string? selects the primary constructor, since a bare null would also match
        /// the record's copy constructor.
        /// </summary>
        [TsIgnore]
        public static JGetNextItemModel Empty => new((string?)null);
    }

    /// <summary>
    /// ID is an array, so one model can carry several item IDs.
    /// </summary>
    [ExportTsInterface]
    public sealed record JChangeStateModel
    (
        string[] ID
    );

    [ExportTsInterface]
    public sealed record JChangeSettingsModel
    (
        bool LoopDisabled,
        PlayOrientation Orientation
    );
}
