using System;
using System.Text;

namespace SafeNet
{
	/// <summary>
	/// Stand-in for SafeNet.SLM, the Sentinel LM client library, and the licence server behind it,
	/// which the tree lacks. It has only the members that AldeVex.Licensing.Provider.SentinelLM
	/// calls. It stands for a licence server that always refuses: no licence is ever granted, no
	/// server is ever found, no feature is added or deleted, no handle is valid and no machine id
	/// is given. The client settings (initialise, clean up, contact server, error handling,
	/// timers) succeed, and LSGetMessage always answers with the text of the status it is given.
	/// A buffer size larger than the buffer handed over is refused, since the library would write
	/// up to that size.
	/// </summary>
	public sealed class SLM
	{
		// Status codes; SentinelLM.CheckStatus sorts them into its LicenseException types.
		private const int Success = 0;
		private const int NoServerFound = 3;			// CANNOT_ACCESS_LICENSE_SERVER
		private const int NoContactServer = 4;			// SentinelLM.GetContactServer: none set
		private const int NoLicenseAvailable = unchecked((int)0xC8001002);	// NO_LICENSES_AVAILABLE
		private const int Refused = 101;				// VENDOR_SPECIFIC
		private const int InvalidHandle = 102;			// VENDOR_SPECIFIC
		private const int BadBufferSize = 103;			// VENDOR_SPECIFIC

		private static string contactServer = null;

		private SLM() {}

		private static string Describe(int status)
		{
			switch (status)
			{
				case Success: return "Success";
				case NoServerFound: return "No license server found";
				case NoContactServer: return "No contact server set";
				case NoLicenseAvailable: return "No license available: the license server refused the request";
				case Refused: return "Refused by the license server";
				case InvalidHandle: return "Invalid license handle";
				case BadBufferSize: return "Buffer size larger than the buffer";
				default: return string.Format("Unknown status 0x{0:x}", status);
			}
		}

		public static int VLSinitialize() { return Success; }
		public static int VLScleanup() { return Success; }
		public static int VLSerrorHandle(int flag) { return Success; }
		public static int VLSsetErrorHandler(ref int handler, int reserved) { return Success; }
		public static int VLSdisableLocalRenewal() { return Success; }

		public static int VLSdisableAutoTimer(int handle, int state)
		{
			return handle == 0 ? Success : InvalidHandle;
		}

		public static int VLSsetContactServer(string server)
		{
			contactServer = server;
			return Success;
		}

		public static int VLSgetContactServer(StringBuilder server, int size)
		{
			if (size > server.Capacity) return BadBufferSize;
			if (contactServer == null) return NoContactServer;
			if (contactServer.Length >= size) return BadBufferSize;
			server.Length = 0;
			server.Append(contactServer);
			return Success;
		}

		public static int VLSdiscover(string feature, string version, string reserved1, int size, StringBuilder servers, int flags, string reserved2)
		{
			if (size > servers.Capacity) return BadBufferSize;
			return NoServerFound;
		}

		public static int LSRequest(string server, string user, string feature, string version, ref uint units, string logComment, ref CHALLENGE challenge, ref int handle)
		{
			return NoLicenseAvailable;
		}

		public static int LSRelease(int handle, uint units, string logComment) { return InvalidHandle; }

		public static int LSUpdate(int handle, uint units, ref int response, string logComment, ref CHALLENGE challenge)
		{
			return InvalidHandle;
		}

		public static int VLSgetHandleInfo(int handle, ref VLSClientInfo info) { return InvalidHandle; }

		public static int VLSaddFeature(string licenseString, string reserved, ref CHALLENGE challenge) { return Refused; }

		public static int VLSaddFeatureToFile(string licenseString, string reserved1, string reserved2, ref CHALLENGE challenge)
		{
			return Refused;
		}

		public static int VLSdeleteFeature(string feature, string version, string reserved, ref CHALLENGE challenge)
		{
			return Refused;
		}

		public static int VLSgetMachineID(uint lockSelector, ref VLSmachineID machineId, ref uint id) { return Refused; }

		public static int VLSmachineIDtoLockCode(ref VLSmachineID machineId, uint lockSelector, ref uint lockCode)
		{
			return Refused;
		}

		public static int LSGetMessage(int handle, int status, StringBuilder message, uint size)
		{
			message.Length = 0;
			message.Append(Describe(status));
			return Success;
		}
	}
}
