/*
 * Reads a volume's free space in bytes through WMI, using the Win32_LogicalDisk instance whose
 * DeviceID is the given string.
 */
namespace AldeVex.Util
{
	//---------------------------------------------------------------------
	using System.Management;
	
	/// <summary>
	/// Summary description for LocalMachine.
	/// </summary>
	public class LocalMachine
	{
		public static ulong GetFreeSpaceOnVolume(string volume)
		{
			string managementID = "Win32_LogicalDisk.DeviceID='" + volume +"'";
			using (ManagementObject mo = new ManagementObject(managementID))
				return (ulong)mo.Properties["FreeSpace"].Value;
		}
	}
}
