/*
 * Holds a title, video size, duration, FPS, bit rate and target file name.
 */
namespace User.Services.Helpers
{
	public sealed record YTFileInfo(string Title, 
									int Width, int Height, int Duration, int FPS, int BitRate, 
									string TargetFileName);
}
