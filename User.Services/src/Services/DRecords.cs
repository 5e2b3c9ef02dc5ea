/*
 * Immutable positional records describe stored video and overlay items; a video item may point to
 * an overlay by its GUID, and each item nests its own properties record, so equality compares all
 * fields.
 */
namespace User.Services.Services;
/// <summary>
/// OverlayUID is nullable, so a video need not have an overlay.
/// </summary>
public sealed record DVideoItem(
    System.Guid UID,
    System.DateTime Created,
    string FileName,
    string ExternalUrl,
    string ThumbUrl,
    DVideoItemProperties Properties,
    System.Guid? OverlayUID
);

public sealed record DVideoItemProperties(
    long Length,
    int Duration,
    int Width,
    int Height,
    string Codec,
    string PixelFormat,
    double FrameRate,
    int BitRate
);

public sealed record DOverlayItem(
    System.Guid UID,
    System.DateTime Created,
    string FileName,
    string ExternalUrl,
    string ExternalThumbUrl,
    DOverlayProperties Properties,
    User.Interfaces.Models.OverlayType Type
);

/// <summary>
/// Unlike video properties, these hold only a length, width and height.
/// </summary>
public sealed record DOverlayProperties(
    long Length,
    int Width,
    int Height
);
