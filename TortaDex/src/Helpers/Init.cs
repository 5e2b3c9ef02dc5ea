using System.IO;
using Common;

namespace TortaDex.Helpers;

internal static class Init
{
    /// <summary>
    /// Creates the folders the settings name before anything uses them.
    /// </summary>
    public static void Prepare(ConfigGeneral config, Serilog.ILogger logger)
    {
        foreach (var folder in new[] { config.VideoLocation, Path.Combine(config.VideoLocation, Consts.OVERLAY_SUBDIR), config.PlaylistPath })
        {
            Directory.CreateDirectory(folder);
            logger.Information("Folder: {0}", Path.GetFullPath(folder));
        }
    }
}
