using System;
using System.Management;
using System.Net;

namespace Util
{
	public class MacAddressUtility
	{
		private MacAddressUtility()
		{
		}

		/// <summary>
		/// Get the first Mac address that corresponds to an enabled NIC
		/// </summary>
		/// <returns></returns>
		public static string GetMacAddress()
		{
			ObjectQuery query = new ObjectQuery("Select MacAddress,IPAddress from Win32_NetworkAdapterConfiguration where IPEnabled=TRUE");
			ManagementObjectSearcher searchProcedure = 
				new ManagementObjectSearcher(query);
			ManagementObjectCollection resultCollection = searchProcedure.Get();


			// This value is returned when no adapter has IP enabled.
			string mac = "00:00:00:00:00:00";
			foreach (ManagementObject result in resultCollection)
			{
				if (result["IPAddress"] != null)
				{
					// Takes the first adapter with an IP in the order WMI gives them, which is not
					// sorted.
					mac = result["MacAddress"].ToString();
					break;
				}
			}

			return mac;
		}
	
	}

    public class FileUtility
    {
        /// <summary>
        /// The cut to 120 counts only this name, not the folder path it will be joined with.
        /// </summary>
        public static string MakeValidFileName(string fileName)
        {
            // Most people use underscore (_) instead of colon (:), so it's replaced with underscore.
            string newName = fileName.Replace(":", "_");
            newName = newName.Replace("/", "_");
            newName = newName.Replace(@"\", "_");
            newName = newName.Replace("?", "_");
            newName = newName.Replace("*", "_");
            newName = newName.Replace("\"", "_");
            newName = newName.Replace("<", "_");
            newName = newName.Replace(">", "_");
            newName = newName.Replace("|", "_");
            
            // file name cannot exceed 120 chars with path info
            if (newName.Length > 120)
            {
                newName = newName.Substring(0, 120);
            }

            return newName;
        }
    }
}
