using System;
using System.ComponentModel;
using System.Reflection;

using log4net;

namespace AldeVex.Licensing.Provider
{
	/// <summary>
	/// Concrete <see cref="License"/> type to restrict usage of licensed components.
	/// Implements <see cref="IRuntimeRenewableLicense"/> so that license lifetime
	/// of all components on the framework does not expire.
	/// </summary>
	public class SentinelLMSimpleLicense : License, IRuntimeRenewableLicense
	{
		private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);	

        /// <summary>
        /// Read once when the type loads; a later change to the setting is not seen until restart.
        /// </summary>
        public static string ForceFirstLicenseServer = AldeVex.Configuration.AppSettings.GetSetting("SentinelLMSimpleLicense.ForceFirstLicenseServer", "no-net");
        /// <summary>
        /// The setting is returned as text and parsed, so a value other than true or false makes
        /// the type initialiser throw.
        /// </summary>
        public static bool FindAllLicenseServersOnStart = bool.Parse(AldeVex.Configuration.AppSettings.GetSetting("SentinelLMSimpleLicense.FindAllLicenseServersOnStart", true));

		string[] servers = null;
		
		/// <summary>
		/// Initialize Sentinel LM; get server list
		/// </summary>
		protected virtual void InitLM()
		{
			log.Info("Initializing SentinelLM");
			// Falls back to the current contact server alone if discovery is off or fails. This
			// list is only used to fill in the exception when a request fails.
			servers = new string[] {SentinelLM.GetContactServer()};
			
			if (FindAllLicenseServersOnStart)
			{
				try
				{
					servers = SentinelLM.FindServers();
				}
				catch (Exception e)
				{
					log.Warn("Failed to find other license servers", e);
				}
			}
		}

		#region CommonSLM
		int handle = 0;
		SentinelLMLicenseInfo licenseInfo = new SentinelLMLicenseInfo();

		/// <summary>
		/// Get a license 
		/// </summary>
		/// <throws>LicenseException if license not available</throws>
		protected virtual void AcquireLicense()
		{
			try 
			{
				string cs = SentinelLM.GetContactServer();
				if (cs == null || cs.Equals(String.Empty)) cs = "(not specified)";

				log.Info(String.Format("Requesting {0} using license server {1}", licenseInfo.ToString(), cs));
				// The handle stays 0 until a request succeeds; release and update both treat 0 as
				// nothing held.
				SentinelLM.Request(licenseInfo.FeatureName, licenseInfo.FeatureVersion, out handle);
			} 
			catch (LicenseException le)
			{
				// SentinelLM reports every failure as a LicenseException around its SentinelLMException.
				SentinelLMException e = (SentinelLMException)le.InnerException;
                log.Error("Request failed for " + licenseInfo.ToString(), e);

                // Attaches feature, version and the known servers to the exception before
                // rethrowing, so callers can report them.
                e.Feature = licenseInfo.FeatureName;
				e.Version = licenseInfo.FeatureVersion;
				e.Servers = servers;
				
				throw;  // rethrow it
			} 

			licenseInfo.Acquired = DateTime.Now;

		}
		
		/// <summary>
		/// Release a license
		/// </summary>
		public virtual void ReleaseLicense()
		{
            log.Info("Releasing license: " + licenseInfo.ToString() + "...");
            if (handle != 0)
            {
                try
                {
                    SentinelLM.Release(handle);
                }
                finally
                {
                    // Cleared even when Release throws, so a later Dispose or release never
                    // releases the same handle twice.
                    handle = 0;
                }
            }
		}

		#endregion


        bool disposed = false;

        /// <summary>
        /// Initialize with feature name and version
        /// </summary>
        /// <param name="featureName"></param>
        /// <param name="version"></param>
        public SentinelLMSimpleLicense(string featureName, string version)
		{
			// Runs from the base constructor before any subclass constructor body, and the virtual
			// AcquireLicense override runs then too, so subclass fields set in constructors are
			// not yet assigned.
			InitLM();
			
			// Build license info
            licenseInfo.FeatureName = featureName;
            licenseInfo.FeatureVersion = version;
			
			AcquireLicense();
		}

		/// <summary>
		/// when license disposed, release license token
		/// </summary>
		public override void Dispose()
		{
            log.Info("Disposing license " + licenseInfo.ToString() + "...");
            // Guards against a second release from the finalizer after an explicit Dispose. A
            // release failure is only logged, because this also runs on the finalizer thread.
            if (!disposed)
            {
                try
                {
                    ReleaseLicense();
                }
                catch (Exception e)
                {
                    log.Error(String.Format("Failed to release license ({0}) during Dispose()", licenseInfo.ToString()), e);
                }
                disposed = true;
            }
		}

		/// <summary>
		/// return correct license key as a string
		/// </summary>
		public override string LicenseKey 
		{
			get 
			{
				return licenseInfo.ToString();
			}
		}

		~SentinelLMSimpleLicense()
		{
			Dispose();
		}
		
		public ILicenseInfo LicenseInfo
		{
			get
			{
				return licenseInfo;
			}
		}

        /// <summary>
        /// Force-update the license so that it does not expire.  
        /// </summary>
        /// <see cref="IRuntimeRenewableLicense"/>
		public void RenewLicense() 
		{
			log.Debug("Renewing " + licenseInfo.ToString());
			UpdateLicense();
		}

		protected virtual void UpdateLicense()
		{
			// Does nothing silently when no licence is held, so renewing after release is not an
			// error.
			if (handle != 0)
			{
				SentinelLM.Update(handle);
				licenseInfo.Renewed = DateTime.Now;
			}
		}
	}
}
