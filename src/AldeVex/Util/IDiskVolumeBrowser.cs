using System.IO;

namespace AldeVex.Util
{
	/// <summary>
	/// Reports the sizes of directories and drives and the space left on drives.
	/// </summary>
	public interface IDiskVolumeBrowser
	{
		long DirectorySizeInBytes (string folderName, bool includeChildren);

		long DirectorySizeInBytes (DirectoryInfo dirInfo, bool includeChildren);

		/// <summary>
		/// Drive figures are ulong while directory sizes are long, so take care when mixing them.
		/// </summary>
		ulong AvailableSpaceOnDriveInBytes(string path);
		ulong DriveSizeInBytes(string path);
	}
}
