/*
 * Immutable description of an overlay: file, thumbnail, pixel size, remote reference and
 * OverlayType, with a short text form for display or logging.
 */
namespace User.Interfaces.Models
{
    public sealed record SOverlayItem(
        string ID,
        string FileName,
        string Thumbnail,
        int Width,
        int Height,
        SItemRemote Remote,
        OverlayType Type
    )
    {
        /// <summary>
        /// Leaves out Thumbnail and Remote; size prints as WidthxHeight, e.g. 640x480.
        /// </summary>
        public override string ToString() => $"{ID} ({FileName}), {Width}x{Height} [{Type}]";
    }
}
