/*
 * Builds the exported playlist model from a stored playlist, copying the items and the loop,
 * volume and orientation settings field by field.
 */
using System;
using System.Linq;
using CSharpFunctionalExtensions;
using Common;
using TypeGen.Core.TypeAnnotations;
using User.Interfaces.Models;

namespace User.Interfaces
{
    [ExportTsInterface]
    public sealed record JPlaylistModel(
        JPlaylistItemModel[] Items,
        bool LoopDisabled,
        int Volume,
        PlayOrientation Orientation,
        JPlaylistStorage Storage,
        JDownloadItem[] Downloads
    )
    {
        /// <summary>
        /// This factory always sets storage to zero total and zero free bytes and downloads to an
        /// empty array. Any real values must be supplied afterwards, for example with a
        /// with-expression.
        /// </summary>
        public static JPlaylistModel From(SPlaylist from) => new JPlaylistModel(
            from.Items.Select(p => new JPlaylistItemModel(p.ID, p.FileName, p.Thumbnail, p.Length, p.Added, p.Width, p.Height, p.Duration, p.Disabled, p.IsCamera, p.AttachedOverlayID, p.OverlayAnimation)).ToArray(),
            from.LoopDisabled,
            from.Volume,
            from.Orientation,
            new JPlaylistStorage(0, 0),
            Array.Empty<JDownloadItem>()
        );
    }
}
