/*
 * Immutable playlist entry holding file metadata, media measurements, flags and optional overlay,
 * camera and remote links, with an orientation derived from its pixel size.
 */
namespace User.Interfaces.Models
{
    public sealed record SPlaylistItem(
        string ID,
        string FileName,
        string Thumbnail,
        long Length,
        DateTime Added,
        double Bitrate,
        double Framerate,
        double Duration,
        PlaylistLinkType? Type,
        int Width,
        int Height,
        bool IsCamera,
        bool Disabled,
        OverlayAnimate OverlayAnimation,
        string? AttachedOverlayID,
        string? CameraSettings,
        SItemRemote? Remote
    )
    {
        /// <summary>
        /// Ties count as portrait, so a square or 0x0 item gives Vertical.
        /// </summary>
        public PlayOrientation GetOrientation() => Width > Height ? PlayOrientation.Horizontal : PlayOrientation.Vertical;

        /// <summary>
        /// Bitrate is divided by 1024 before printing, so 5120 shows as 5.00 Mbps; every number
        /// here rounds to two decimals.
        /// </summary>
        public override string ToString() =>
          $"{ID} ({FileName}) [{Bitrate / 1024d:0.00} Mbps, {Framerate:0.00} fps, {Duration:0.00} sec, {Width}x{Height}]";
    }
}
