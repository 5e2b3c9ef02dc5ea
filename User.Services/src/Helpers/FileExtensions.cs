/*
 * Deletes every file in one folder matching a file name or wildcard mask, logging each deletion
 * and each failure; one failed file doesn't stop the rest.
 */
using Shared;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace User.Services.Helpers;

internal static class FileExtensions
{
	public static void Delete(this String fileNameOrMask, ILogger logger)
	{
		var folder = Path.GetDirectoryName(fileNameOrMask);

		// A missing folder, or a bare name with no directory part, ends the call with nothing
		// deleted.
		if (!Directory.Exists(folder)) return;

		var files = Directory.EnumerateFiles(folder, Path.GetFileName(fileNameOrMask), SearchOption.TopDirectoryOnly);

		foreach (var file in files)
		{
			try
			{
				File.Delete(file);
				logger.LogDebug("[{0}] Deleted file", file);
			}
			catch(Exception e)
			{
				logger.LogError("Failed to delete file: {0}, exception: {1}", file, e.Flatten().Message);
			}
        }
    }
}
