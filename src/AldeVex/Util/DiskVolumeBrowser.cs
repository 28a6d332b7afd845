namespace AldeVex.Util
{
	//---------------------------------------------------------------------
	using System;
    using System.IO;
    using System.Management;
	
	/// <summary>
	/// Concrete implementation of IDiskVolumeBrowser.  This code was
    /// adapted from:
    /// http://www.codeproject.com/csharp/folderandfilesizes.asp
    /// http://www.codeproject.com/KB/cs/diskinformation.aspx
	/// </summary>
	public class DiskVolumeBrowser : IDiskVolumeBrowser 
	{
        /// <summary>
        /// Constructor
        /// </summary>
        public DiskVolumeBrowser()
        {
        }

        /// <summary>
        /// Returns the size in Bytes of the specified folder.
        /// </summary>
        /// <param name="folderName">Name of the folder whose size will be determined.</param>
        /// <param name="includeChildren">If true, all sub-folders will be included in the size determination.</param>
        /// <returns>The size in Bytes of the specified folder.</returns>
        public long DirectorySizeInBytes(string folderName, bool includeChildren)
        {
            DirectoryInfo dir = new System.IO.DirectoryInfo(folderName);
            return DirectorySizeInBytes(dir, includeChildren);
        }

        /// <summary>
        /// Returns the size in Bytes of the specified folder.
        /// </summary>
        /// <param name="dirInfo">DirectoryInfo object that provides access to directory information to be used in size determination.</param>
        /// <param name="includeChildren">If true, all sub-folders will be included in the size determination.</param>
        /// <returns>The size in Bytes of the folder associated with the specified DirectoryInfo object.</returns>
        public long DirectorySizeInBytes(DirectoryInfo dirInfo, bool includeChildren)
        {
            // Only file lengths are summed, so an empty folder, or one holding only empty
            // sub-folders, returns 0.
            long size = 0;
            // add file sizes
            FileInfo[] fis = dirInfo.GetFiles();
            foreach (FileInfo fi in fis)
            {
                size += fi.Length;
            }
            // add subdirectory sizes
            if (includeChildren)
            {
                DirectoryInfo[] dirs = dirInfo.GetDirectories();
                foreach (DirectoryInfo dir in dirs)
                {
                    // Each level passes includeChildren on, so every depth is counted. A folder
                    // that GetFiles or GetDirectories cannot read throws and ends the whole sum.
                    size += DirectorySizeInBytes(dir, includeChildren);
                }
            }
            return size;
        }

        /// <summary>
        /// Gets the amount of free space in Bytes of the drive that contains the
        /// specified path.
        /// </summary>
        /// <param name="path">Full path name that identifies the drive.</param>
        /// <returns>The amount of free space in bytes of the drive containing the specified path.</returns>
        public ulong AvailableSpaceOnDriveInBytes(string path) {
            PropertyDataCollection properties = GetDiskProperties(path);
            // The unboxing cast needs the WMI value boxed exactly as ulong. A null value throws.
            return (ulong)properties["FreeSpace"].Value;
        }

        /// <summary>
        /// Returns the total size in Bytes of the drive that contains the
        /// specified path.
        /// </summary>
        /// <param name="path">Full path name that identifies the drive.</param>
        /// <returns>The size in bytes of the drive containing the specified path.</returns>
        public ulong DriveSizeInBytes(string path)
        {
            PropertyDataCollection properties = GetDiskProperties(path);
            return (ulong)properties["Size"].Value;
        }

        /// <summary>
        /// Get the properties for the drive that is associated with the specified
        /// path.
        /// </summary>
        /// <param name="path">Full path name that identifies the drive.</param>
        /// <returns>PropertyDataCollection containing descriptive properties of the drive
        /// that is associated with the specified path.</returns>
        private PropertyDataCollection GetDiskProperties(string path)
        {
            string pathRoot = System.IO.Path.GetPathRoot(path);
            // GetPathRoot turns "C:\data\x" into "C:\". Cutting at the first backslash leaves
            // "C:", the form Win32_LogicalDisk uses as DeviceID.
            int slashLocation = pathRoot.IndexOf(@"\");
            if (slashLocation >= 0)
                pathRoot = pathRoot.Remove(slashLocation, pathRoot.Length - slashLocation);
            string objectPath = string.Format("Win32_LogicalDisk.DeviceID=\"{0}\"", pathRoot);
            ManagementObject managementObject = new ManagementObject(objectPath);
            // Get loads the properties here, so a drive WMI cannot find fails on this call rather
            // than on a later property read.
            managementObject.Get();
            return managementObject.Properties;
        }
	}
}
