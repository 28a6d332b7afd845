/*
 * Static wrapper over the SafeNet Sentinel LM native API. Most public calls first run Initialize,
 * which starts the library once and hooks domain unload and process exit to ShutDown. Every native
 * status goes through CheckStatus, which turns any nonzero code into a LicenseException wrapping a
 * SentinelLMException. Request records each granted handle with its acquisition time in
 * licenseRegistry and Release removes it, so ShutDown can release handles a client never returned
 * before cleaning up the library. The remaining methods query or change servers and features, and
 * build lock strings from the machine id.
 */
using System;
using System.Text;
using System.Collections;
using System.Reflection;

using log4net;
using Util;

using AldeVex.Configuration;
using AldeVex.Logging;
using AldeVex.Licensing;

namespace AldeVex.Licensing.Provider
{
    /// <summary>
    /// Encapsulates the Sentinel License Manager API library.
    /// Not well tested for reentrancy.
    /// </summary>
	public sealed class SentinelLM
	{
		/// <summary>
		/// C# interface for SentinelLM error handler function.
		/// </summary>
		public delegate uint ErrorHandler(uint errorCode, string feature);

        /// <summary>
        /// Read once when the type initializes. bool.Parse accepts only true or false in any case,
        /// so any other setting value makes the type initializer throw.
        /// </summary>
        public static bool ReleaseDanglingLicensesOnShutdown = bool.Parse(AppSettings.GetSetting(
            "SentinelLM.ReleaseDanglingLicensesOnShutdown", true));

		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public const uint DefaultLockSelector = 20u;
		private const char ServerNameSeparator = ':';

		private const int DefaultOutputBufferSize = 2048;
		private const string DefaultUser = "SentinelLM User";

		/// <summary>
		/// Maps each live handle to DateTime.Now at the moment it was acquired. AfterRequest adds
		/// entries, AfterRelease removes them and ShutDown drains the rest. The static fields here
		/// are used without locking.
		/// </summary>
		private static SortedList licenseRegistry = new SortedList();
        private static bool isInitialized = false;

		/// <summary>
		/// Each of these logging helpers calls GetContactServer, so every log line makes an extra
		/// native call that can itself throw.
		/// </summary>
		private static void BeforeRequest(string featureName, string version, int unitsRequested, string logComment)
		{
			log.Info(string.Format("Requesting {0} '{1} {2}' license (server: {3}, comment: '{4}')", unitsRequested, featureName, version, GetContactServer(), logComment));
		}
		private static void AfterRequest(int handle, string featureName, string version, int unitsReceived)
		{
            // SortedList.Add throws ArgumentException if the same handle is already registered.
            licenseRegistry.Add(handle, DateTime.Now);
			log.Info(string.Format("Received {0} '{1} {2}' license(s) (handle: 0x{3:x}, server: {4})", unitsReceived, featureName, version, handle, GetContactServer()));
		}
		private static void BeforeRelease(int handle)
		{
			log.Info(string.Format("Releasing license... (handle: 0x{0:x}, server: {1})", handle, GetContactServer()));
		}
		private static void AfterRelease(int invalidHandle)
		{
            licenseRegistry.Remove(invalidHandle);
			log.Info(string.Format("Released license (handle: 0x{0:x}, server: {1})", invalidHandle, GetContactServer()));
		}

		public static bool IsInitialized
		{
			get { return isInitialized; }
		}

		public static void Initialize()
		{
			Initialize(false, false, false);
		}
		/// <summary>
		/// Only the first call does anything, and later calls ignore their flags. Request and the
		/// other public methods call the parameterless overload, so if one of them runs first, the
		/// library starts with default error handling off, the auto timer disabled globally and
		/// local renewal disabled.
		/// </summary>
		public static void Initialize(bool useDefaultErrorHandling, bool useAutoTimer, bool enableLocalRenewal)
		{
			if (!isInitialized) {
				log.Info("Initializing");

				CheckStatus(SafeNet.SLM.VLSinitialize(), "Failed to initialize SentinelLM");

				// Makes ShutDown run, and release any dangling licenses, when the domain unloads
				// or the process exits.
				AppDomain.CurrentDomain.DomainUnload += new EventHandler(CurrentDomain_DomainUnload);
				AppDomain.CurrentDomain.ProcessExit += new EventHandler(CurrentDomain_ProcessExit);

                // Set before the three settings below, which go through CheckStatus. If one of
                // them throws, the library counts as initialized but is left unconfigured.
                isInitialized = true;

				DefaultErrorHandlingEnabled = useDefaultErrorHandling;
				if (!useAutoTimer) DisableAutoTimer();
				if (!enableLocalRenewal) DisableLocalRenewal();
			}
		}
		public static void ShutDown()
		{
			if (isInitialized) {

                if (ReleaseDanglingLicensesOnShutdown)
                {
                    log.Info(string.Format("Found {0} dangling licenses", licenseRegistry.Keys.Count));

                    // The keys are copied first because Release, through AfterRelease, removes
                    // each entry from licenseRegistry, which would break enumeration over the live
                    // list.
                    ArrayList keysToRemove = new ArrayList(licenseRegistry.GetKeyList());
                    foreach (int licenseId in keysToRemove)
                    {
                        log.Warn(string.Format("Client didn't release license with handle 0x{0:x} acquired {1}, releasing forcibly.", licenseId, licenseRegistry[licenseId]));
                        // Release still acts here because isInitialized stays true until the
                        // cleanup below. If any release fails, CheckStatus throws out of ShutDown
                        // before VLScleanup runs.
                        SentinelLM.Release(licenseId);
                    }
                }

				log.Info("Shutting down");
				CheckStatus(SafeNet.SLM.VLScleanup(), "Failed to clean up SentinelLM");
				isInitialized = false;

				// Removing a new delegate instance works because delegate equality compares the
				// target method, not the delegate instance.
				AppDomain.CurrentDomain.DomainUnload -= new EventHandler(CurrentDomain_DomainUnload);
				AppDomain.CurrentDomain.ProcessExit -= new EventHandler(CurrentDomain_ProcessExit);
			}
		}
		private static void CurrentDomain_DomainUnload(object sender, EventArgs e)
		{
			log.Info("The AppDomain using SentinelLM library is unloading");
			ShutDown();
		}
		private static void CurrentDomain_ProcessExit(object sender, EventArgs e)
		{
			log.Info("The process containing an AppDomain using SentinelLM library is unloading");
			ShutDown();
		}

		public static void Request(string featureName, string version, out int handle)
		{
			SentinelLM.Request(featureName, version, String.Empty, 1, out handle);
		}
		/// <summary>
		/// Initializes on demand, logs, then asks the native library for unitsDesired units across
		/// all servers. unitsReceived goes in as the desired count and comes back as the count
		/// granted, which is what AfterRequest logs. The native response becomes the handle.
		/// </summary>
		public static void Request(string featureName, string version, string logComment, int unitsDesired, out int handle)
		{
			SentinelLM.Initialize();

			BeforeRequest(featureName, version, unitsDesired, logComment);

			int response = 0;
            uint unitsReceived = (uint)unitsDesired;
            SafeNet.CHALLENGE attempt = default(SafeNet.CHALLENGE);
			
			CheckStatus(
				SafeNet.SLM.LSRequest(
					string.Empty, // an empty string here for all servers
					DefaultUser,
					featureName,
					version,
					ref unitsReceived,
					logComment,
                    ref attempt,
					ref response),
				"Failed to acquire license via VLSqueuedRequest");

			// Reached only when CheckStatus has passed, so a failed request never enters
			// licenseRegistry.
			handle = response;

			AfterRequest(handle, featureName, version, (int)unitsReceived);
		}

		/// <summary>
		/// Does nothing when the library is not initialized, including after ShutDown. The registry
		/// entry is dropped only after the native release succeeds.
		/// </summary>
		public static void Release(int handle)
		{
            if (isInitialized)
            {
                SentinelLM.BeforeRelease(handle);
                CheckStatus(
                    SafeNet.SLM.LSRelease(handle, uint.MaxValue, null),
                    string.Format("Failed to release license (handle: 0x{0:x})", handle));
                SentinelLM.AfterRelease(handle);
            }
		}

		public static string GetContactServer()
		{
			SentinelLM.Initialize();

			StringBuilder result = new StringBuilder(DefaultOutputBufferSize);

			// Passes the builder's capacity of 2048 as the buffer length for the native call to
			// fill.
			int svrRes = SafeNet.SLM.VLSgetContactServer(result, result.Capacity);

			// A status of 4 returns null instead of throwing. string.Format in the logging helpers
			// then prints an empty server.
			if (svrRes == 4) {
				return null;
			}
			else {
				CheckStatus(svrRes, "Failed to get contact server");
			}

			return result.ToString();
		}
		public static void SetContactServer(string server)
		{
			SentinelLM.Initialize();

			CheckStatus(SafeNet.SLM.VLSsetContactServer(server), "Failed set set contact server to " + server);
		}
		public static string[] FindServers()
		{
			return SentinelLM.FindServers(null);
		}
		public static string[] FindServers(string feature)
		{
			return SentinelLM.FindServers(feature, null);
		}
		/// <summary>
		/// The shorter overloads pass null feature and version straight through to VLSdiscover.
		/// </summary>
		public static string[] FindServers(string feature, string version)
		{
			SentinelLM.Initialize();

			StringBuilder result = new StringBuilder(DefaultOutputBufferSize);

			CheckStatus(SafeNet.SLM.VLSdiscover(feature, version, null, result.Capacity, result, 0, null), "Failed to discover servers");

			// The native result is one string of names joined by ':', e.g. "srvA:srvB" yields two
			// entries. An empty result yields one empty string.
			return result.ToString().Split(SentinelLM.ServerNameSeparator);
		}

        /// <summary>
        /// Adds a feature to the server.
        /// </summary>
        /// <param name="licenseString">License string</param>
		public static void AddFeatureToServer(string licenseString)
        {
			SentinelLM.Initialize();

            // The reply structure is filled by reference and then discarded.
            SafeNet.CHALLENGE reply = new SafeNet.CHALLENGE();
			CheckStatus(SafeNet.SLM.VLSaddFeature(licenseString, null, ref reply), "Failed to add feature to server: " + licenseString);

            SentinelLM.log.Info("Added feature to server");
		}

        /// <summary>
        /// Adds a feature to the server and to its license file.
        /// </summary>
        /// <param name="licenseString">License string</param>
        public static void AddFeatureToServerAndFile(string licenseString)
        {
            SentinelLM.Initialize();

            SafeNet.CHALLENGE reply = new SafeNet.CHALLENGE();
            CheckStatus(SafeNet.SLM.VLSaddFeatureToFile(licenseString, null, null, ref reply), "Failed to add feature to server and file: " + licenseString);

            SentinelLM.log.Info("Added feature to server and file");
        }

        /// <summary>
        /// Removes a feature from the server.
        /// </summary>
        /// <param name="feature">Feature name</param>
        /// <param name="version">Version number</param>
        public static void RemoveFeatureFromServer(string feature, string version)
        {
            SentinelLM.Initialize();

            SafeNet.CHALLENGE reply = new SafeNet.CHALLENGE();
            CheckStatus(SafeNet.SLM.VLSdeleteFeature(feature, version, null, ref reply), string.Format("Failed to delete feature {0} {1} from server", feature, version));

            SentinelLM.log.Info(string.Format("Deleted feature {0} {1} from server", feature, version));
        }

		/// <summary>
		/// Write-only: true calls VLSerrorHandle(1) and false calls VLSerrorHandle(0), and a
		/// nonzero status throws either way.
		/// </summary>
		public static bool DefaultErrorHandlingEnabled
		{
			set
			{
				if (value) {
					CheckStatus(SafeNet.SLM.VLSerrorHandle(1), "Could not enable default error handling");
				}
				else {
					CheckStatus(SafeNet.SLM.VLSerrorHandle(0), "Could not disable default error handling");
				}
			}
		}

		public static void DisableAutoTimer()
		{
			CheckStatus(SafeNet.SLM.VLSdisableAutoTimer(0 /* global */, 0 /* FALSE */),
				"Failed to globally disable Auto Timer");
		}
		/// <summary>
		/// Same call as the global overload but scoped to one license handle. Neither overload
		/// calls Initialize.
		/// </summary>
		public static void DisableAutoTimer(int handle)
		{
			CheckStatus(SafeNet.SLM.VLSdisableAutoTimer(handle, 0 /* FALSE */),
				"Failed to disable Auto Timer for the specified license");
		}
		public static void DisableLocalRenewal()
		{
			CheckStatus(SafeNet.SLM.VLSdisableLocalRenewal(), "Failed to disable local renewal");
		}

        /// <summary>
        /// Updates the license attached to the runtime connection.  
        /// </summary>
        /// <param name="handle">Unique runtime connection ID (as output by VLSqueuedRequest).</param>
        public static void Update(int handle)
        {
	        // Only the status of LSUpdate is used; response and attempt are discarded. The debug
	        // line queries the contact server, which may initialize the library.
	        int response = 0;
	        SafeNet.CHALLENGE attempt;
	        attempt = default(SafeNet.CHALLENGE);
	        CheckStatus(SafeNet.SLM.LSUpdate(handle, uint.MaxValue, ref response, null, ref attempt),
		        "Failed to update license");
		
	        log.Debug(string.Format("Updated license (handle 0x{0:x}, server: {1})", handle, GetContactServer()));
        }

        /// <summary>
        /// Gets the lock string of the local workstation: the lock selector and the
        /// lock code calculated from the machine id, both in hexadecimal.
        /// </summary>
        public static string GetLockString()
        {
	        return GetLockString(DefaultLockSelector);
        }
        /// <summary>
        /// Formats both numbers in lowercase hex without padding, e.g. selector 20 and code 0x1A2B
        /// give "14-1a2b".
        /// </summary>
        public static string GetLockString(uint desiredSelector)
        {
            uint selector;
            uint code;

            GetLockSelectorAndCode(desiredSelector, out selector, out code);

            return string.Format("{0:x}-{1:x}", selector, code);
        }

        public static void GetLockSelectorAndCode(out uint lockSelector, out uint lockCode)
        {
            GetLockSelectorAndCode(DefaultLockSelector, out lockSelector, out lockCode);
        }
        /// <summary>
        /// lockSelector always comes back equal to desiredLockSelector. The machine id is read with
        /// that selector and then converted to the lock code with the same selector.
        /// </summary>
        public static void GetLockSelectorAndCode(uint desiredLockSelector, out uint lockSelector, out uint lockCode)
        {
            SafeNet.VLSmachineID machId = GetMachineId(desiredLockSelector);
            lockCode = GetLockCode(ref machId, desiredLockSelector);
            lockSelector = desiredLockSelector;
        }

        private static uint GetLockCode(ref SafeNet.VLSmachineID machineId, uint lockSelector)
        {
	        uint mpLockCode = 0U;
	        CheckStatus(
		        SafeNet.SLM.VLSmachineIDtoLockCode(ref machineId, lockSelector, ref mpLockCode),
		        "Failed to generate lock code for machine Id");

            return mpLockCode;
        }

        private static SafeNet.VLSmachineID GetMachineId(uint lockSelector)
        {
	        SafeNet.VLSmachineID machineID = new SafeNet.VLSmachineID();
	        return GetMachineId(lockSelector, ref machineID);
        }
        /// <summary>
        /// The id output is discarded, and the caller gets the machine id structure filled by
        /// reference.
        /// </summary>
        private static SafeNet.VLSmachineID GetMachineId(uint lockSelector, ref SafeNet.VLSmachineID machineId)
        {
	        uint id = 0u;
	        CheckStatus(
		        SafeNet.SLM.VLSgetMachineID(lockSelector, ref machineId, ref id), "Failed to get machine id");

	        return machineId;
        }

        #region Native Methods (SafeNet LM)

        private static void SetErrorHandler(ErrorHandler handler)
		{
			int unknown = 0;
			CheckStatus(SafeNet.SLM.VLSsetErrorHandler(ref unknown, 0), "Failed to set error handler " + (handler == null ? "null" : handler.ToString()));
			log.Info("Set error handler to " + handler.ToString());
		}

		/// <summary>
		/// Uses handle 0 for messages that are not tied to a license handle.
		/// </summary>
		public static string GetMessage(uint status)
		{
            return GetMessage(0, status);
		}

        private static string GetMessage(int handle, uint status)
        {
            StringBuilder message = new StringBuilder(DefaultOutputBufferSize);
            CheckStatus(
                SafeNet.SLM.LSGetMessage(handle, (int)status, message, (uint)message.Capacity),
                "Failed to get error message for Status Code " + status);

            return message.ToString();
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Casting to uint keeps the bit pattern, so a native int with the high bit set matches the
        /// 0xC8... cases below.
        /// </summary>
        private static void CheckStatus(int status, string messageOnFailure)
		{
            CheckStatus((uint)status, messageOnFailure);
        }
        private static void CheckStatus(uint status, string messageOnFailure)
		{
			// Zero is success, and every other status throws. The listed codes map to
			// CANNOT_ACCESS_LICENSE_SERVER or NO_LICENSES_AVAILABLE and everything else to
			// VENDOR_SPECIFIC, so this method never yields UNKNOWN or LICENSE_EXPIRED.
			if (status != 0u) {
                LicenseException.ErrorType errType = LicenseException.ErrorType.UNKNOWN;
                switch (status)
                {
                    case 3u:
                    case 5u:
                    case 14u:
                    case 28u:
                    case 51u:
                    case 56u:
                    case 57u:
                    case 58u:
                    case 0xC8001003u:
                    case 0xC8001008u:
                        errType = LicenseException.ErrorType.CANNOT_ACCESS_LICENSE_SERVER;
                        break;

                    case 0xC8001002u:
                    case 0xC8001005u:
                    case 0xC8001006u:
                    case 0xC800100Cu:
                    case 0xC800100Du:
                        errType = LicenseException.ErrorType.NO_LICENSES_AVAILABLE;
                        break;
                    default:
                        errType = LicenseException.ErrorType.VENDOR_SPECIFIC;
                        break;
                }
				// The inner SentinelLMException keeps the raw status in StatusCode for callers
				// that need more than the category.
				throw new LicenseException(errType, new SentinelLMException(messageOnFailure, status));
			}
        }

		/// <summary>
		/// Builds a name-to-value table of the object's public fields. A field whose read throws is
		/// logged and left out instead of failing the whole call.
		/// </summary>
		private static IDictionary ReflectFields(object obj)
		{
			IDictionary dict = new Hashtable();

			FieldInfo[] fields = obj.GetType().GetFields();

			foreach (FieldInfo fi in fields)
			{
				try {
					dict[fi.Name] = fi.GetValue(obj);
				}
				catch (Exception e) {
					log.Warn("Failed to get value for field " + fi.Name, e);
				}
			}

			return dict;
		}

        /// <summary>
        /// Fills a default VLSClientInfo for the handle and returns its public fields keyed by
        /// name.
        /// </summary>
        public static IDictionary GetLicenseFields(int handle)
        {
            SafeNet.VLSClientInfo handleInfo = default(SafeNet.VLSClientInfo);
            SafeNet.SLM.VLSgetHandleInfo(handle, ref handleInfo);
            return SentinelLM.ReflectFields(handleInfo);
        }

		/// <summary>
		/// True when the native handle info reports a positive is_commuted value.
		/// </summary>
		public static bool IsCommuted(int handle)
		{
            SafeNet.VLSClientInfo handleInfo = default(SafeNet.VLSClientInfo);
            SafeNet.SLM.VLSgetHandleInfo(handle, ref handleInfo);

			return handleInfo.is_commuted > 0;
		}

        #endregion
    }
}
