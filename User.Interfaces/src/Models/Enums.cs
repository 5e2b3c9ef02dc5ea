/*
 * Enums exported to TypeScript through TypeGen attributes: overlay kind and animation, play
 * orientation and link sources.
 */
using TypeGen.Core.TypeAnnotations;

namespace User.Interfaces.Models;

[ExportTsEnum]
public enum OverlayType
{
    /// <summary>
    /// Values are implicit from zero, so reordering members changes their numbers.
    /// </summary>
    Image,
    Video,
}

[ExportTsEnum]
public enum OverlayAnimate
{
    None,
    Forward,
    ForwardBackward,
    BackwardForward,
    Full
}

[ExportTsEnum]
public enum PlayOrientation
{
    Horizontal,
    Vertical
}

[ExportTsEnum]
public enum PlaylistLinkType
{
    Youtube
}
