/*
 * Shared constants for file names, extensions, thumbnail size and key codes. Most are compile-time
 * constants, while the few needing runtime values are static readonly.
 */
namespace Common;

public static class Consts
{
    /// <summary>
    /// Trim removes backslashes from both ends, so a base directory of "C:\App\" becomes "C:\App".
    /// </summary>
    public static readonly string Location = AppContext.BaseDirectory.Trim('\\');

    public const string GLOBAL_PLAYLIST_FILE = "playlist.json";
    public const string GLOBAL_OVERLAYS_FILE = "overlays.json";
    
    /// <summary>
    /// Extensions keep their leading dot, matching the form of an extension taken from a file name.
    /// </summary>
    public const string PNGZ_EXT = ".pngz";
    public const string THUMB_EXT = ".jpg";
    public const string TEMP_EXT = ".tmp";
    public const string OVERLAY_THUMB_EXT = ".thumb.png";
    
    public const string OVERLAY_SUBDIR = "overlays";
    /// <summary>
    /// An Avalonia resource URI pointing at the bundled transparent image.
    /// </summary>
    public static readonly Uri OVERLAY_TRANSPARENT = new Uri("avares://TortaDex/Assets/transparent.png");
    
    public static readonly string[] SUPPORTED_VIDEO_EXTENSIONS = [".mp4", ".mov", ".wmv", ".avi", ".mkv", ".webm", ".gif"];
    public const string RTSP_PREFIX = "rtsp://";
    
    /// <summary>
    /// A 320 by 240 thumbnail has a 4:3 aspect ratio.
    /// </summary>
    public const int THUMB_WIDTH = 320, THUMB_HEIGHT = 240;
    
    /// <summary>
    /// Windows virtual-key codes, as the VK_ names show.
    /// </summary>
    public const int BTN_HOME = 0xAC;
    public const int BTN_BACK = 0xA6;
    public const int BTN_FORW = 0xA7;
    public const int VK_MEDIA_PLAY_PAUSE = 0xB3;
    public const int VK_MEDIA_NEXT_TRACK = 0xB0;
    public const int VK_MEDIA_PREV_TRACK = 0xB1;
    public const int VK_LMENU = 0xA4;         // Left ALT
    public const int VK_RMENU = 0xA5;         // Right ALT
    public const int VK_BROWSER_SEARCH = 0xAA; // Remote's "Search" icon
    public const int VK_APPS = 0x5D;          // Menu key (often the "?" icon)
    
    /// <summary>
    /// Gathers all ten key codes declared above into one list.
    /// </summary>
    public static readonly int[] BTN_HOOKs =
    [
        BTN_HOME,
        BTN_BACK,
        BTN_FORW,
        VK_MEDIA_PLAY_PAUSE,
        VK_MEDIA_NEXT_TRACK,
        VK_MEDIA_PREV_TRACK,
        VK_LMENU,
        VK_RMENU,
        VK_BROWSER_SEARCH,
        VK_APPS,
    ];
}
