/*
 * Takes one snapshot of drives when constructed, keeping only ready fixed or removable drives with
 * a root ending in ":\" and a nonzero size, and looks up their space figures by path.
 */
using System.IO;
using User.Interfaces.Models;

namespace User.Services.Repositories;

internal sealed class ExternalStorageInfo
{
	private readonly JExternalStorageSpaceInfo[] info;

	public ExternalStorageInfo()
	{
		this.info = DriveInfo.GetDrives().Where(p => p.DriveType is DriveType.Removable or DriveType.Fixed && p.IsReady && p.Name.EndsWith(":\\") && p.TotalSize > 0)
													   .Select(p => new JExternalStorageSpaceInfo(p.Name, p.VolumeLabel, p.TotalSize, p.AvailableFreeSpace)).ToArray();
	}

	public JExternalStorageSpaceInfo GetSpaceInfo(string path)
	{
		// The whole string is matched ignoring case, so "e:\" finds drive "E:\" but a subfolder
		// such as "E:\Videos" finds nothing and yields the default value.
		return this.info.FirstOrDefault(p => string.Compare(p.Path, path, StringComparison.OrdinalIgnoreCase) == 0);
	}
}
