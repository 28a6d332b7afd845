/*
 * Defines license classes that each request one SentinelLM feature and version as they are
 * constructed, through the SentinelLMSimpleLicense constructor, and report fixed capability
 * limits. LicenseBase chooses a concrete type from Config for an application and mode, builds it
 * with Activator, and only then stores the mode, so Mode is still null while any constructor runs.
 * The static server setters pass straight through to SentinelLM's contact server. ForensicsLicense
 * uses them to swap that server while it acquires.
 */
using System;
using System.ComponentModel;
using System.Configuration;

using log4net;

using AldeVex.Licensing.Provider;

namespace AldeVex.Licensing
{
	public class LicenseBase : SentinelLMSimpleLicense
	{
		private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);	

		/// <summary>
		/// Static and shared by every caller, so replacing it changes which types all later
		/// CreateLicense and CreateLicenseVendorSpecific calls build.
		/// </summary>
		public static LicenseBaseConfig Config = new LicenseBaseConfig();
		protected string mode = null;
		public virtual string Mode { get { return mode; } }

		/// <summary>
		/// The base constructor already requests the license, so a refused request throws out of
		/// this constructor and no instance exists.
		/// </summary>
		protected LicenseBase(string feature, string version) : base(feature, version) {}
		
		public static void SetGlobalLicenseServer(string licenseServer)
		{
			string ls = licenseServer;
			// Only the log text uses "(null)"; SentinelLM receives the null unchanged.
			if (licenseServer == null) ls = "(null)"; 
			log.Info(String.Format("Setting global license server to '{0}'", ls));
			SentinelLM.SetContactServer(licenseServer);
		}

		public static string GetGlobalLicenseServer()
		{
			return SentinelLM.GetContactServer();
		}

		/// <summary>
		/// The configured type needs a public parameterless constructor and must derive from
		/// LicenseBase, or the cast throws InvalidCastException. A null type becomes a
		/// TypeLoadException. Every failure is logged, then rethrown.
		/// </summary>
		public static LicenseBase CreateLicense(string application, string mode)
		{
			LicenseBase lic = null;
			try
			{
				Type t = Config.GetLicenseType(application, mode);
				if (t == null) throw new TypeLoadException(String.Format("Could not find a license type for '{0}' '{1}'", application, mode));
				lic = (LicenseBase)Activator.CreateInstance(t);
				if (lic != null)
					lic.mode = mode;
			} catch (Exception e)
			{
				log.Error(String.Format("Failed to create {0} {1} license", application, mode), e);
				// A refusal in the licence's constructor reaches here wrapped by Activator.
				if (e is System.Reflection.TargetInvocationException)
					System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				// Reached for exceptions not raised inside the constructor, such as the
				// TypeLoadException or a failed cast, which keep their own stack.
				throw;
			}

			return lic;
		}
		#region CreateLicenseVendorSpecific
		/// <summary>
		/// Always looks up the "VendorDefined" type, whatever mode is. mode only appears in
		/// messages, and the new instance's Mode is vendor_lic_mode.
		/// </summary>
		public static LicenseBase CreateLicenseVendorSpecific(string application, string mode, string vendor_lic_mode)
		{
			LicenseBase lic = null; 
			try
			{
				Type t = Config.GetLicenseType(application, "VendorDefined");
				if (t == null) throw new TypeLoadException
					(String.Format("Could not find a license type for '{0}' '{1},' vendor lic. requested '{2}'", 
						application, mode, vendor_lic_mode));
				// The type must have a constructor taking two strings in this order; otherwise
				// Activator throws and the catch logs and rethrows it.
				object[] param = new object[] {vendor_lic_mode,"00" };
				lic = (LicenseBase)Activator.CreateInstance(t, param);
				if (lic != null)
					lic.mode = vendor_lic_mode;
			}
			catch (Exception e)
			{
				log.Error(String.Format("Failed to create {0} {1} license", application, mode), e);
				// A refusal in the licence's constructor reaches here wrapped by Activator.
				if (e is System.Reflection.TargetInvocationException)
					System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}

			return lic;
		}
		#endregion

	}
}

namespace AldeVex.Licensing.Application
{
	internal class ForensicsLicense : LicenseBase, IForensicsLicense
	{
		private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);	
		private static readonly string LOCAL_LICENSE_SERVER = "no-net";

		public ForensicsLicense() : base("OVFSCst0", "2.1") 
		{}

		/// <summary>
		/// Runs from inside the base constructor, before this class's own constructor body, so it
		/// can rely only on static state such as LOCAL_LICENSE_SERVER.
		/// </summary>
		protected override void AcquireLicense()
        {
			// hack to force obtaining commuter license first
			string ls = LicenseBase.GetGlobalLicenseServer();
			log.Info("ForensicsLicense - attempting local (commuter) license first...");
			LicenseBase.SetGlobalLicenseServer(LOCAL_LICENSE_SERVER);
			bool success = false;
			try
			{
				// On success the contact server is left set to LOCAL_LICENSE_SERVER when this
				// method returns.
				base.AcquireLicense();
				success = true;
				log.Info("Local (commuter) license successfully acquired");
				
			}
			catch (LicenseException)
			{
				success = false;
				log.Info("Failed to acquire license using local (commuter) license; attempting network license server...");
			}
			// The fallback request is not caught, so its LicenseException propagates out of
			// construction.
			if (!success)
			{
				LicenseBase.SetGlobalLicenseServer(ls);
				// and fall back
				base.AcquireLicense();
			}
		}
		public IVEWLicense[] SupportedVEWLicenses
		{
			get {return null; /* unlimited */}
		}
		public bool IsMetered
		{
			get { return false;}
		}
		public bool IsCommuter
		{
			get {return true;}
		}
    }

	/// <summary>
	/// Keeps the inherited acquisition, so it asks only the current contact server.
	/// </summary>
	internal class ForensicsTestLicense : LicenseBase, IForensicsLicense
	{
        public ForensicsTestLicense() : base("OVFSCtst", "2.1") { }
        public IVEWLicense[] SupportedVEWLicenses
		{
			get {return null; /* unlimited */}
		}
		public bool IsMetered
		{
			get { return false;}
		}
		public bool IsCommuter
		{
			get {return false;}
		}
	}

	/// <summary>
	/// The VEW classes differ only in feature name and limits; all five return -1 for
	/// MaxActiveRules and 20 for MaxViews.
	/// </summary>
	internal class VEWStandardLicense : LicenseBase, IVEWLicense
    {
		public VEWStandardLicense() : base("OVVEWst", "2.1") {}

		/// <summary>
		/// Hides the virtual LicenseBase.Mode with a non-virtual property that reads the same
		/// field, so both give the same value.
		/// </summary>
		public new string Mode {get{return mode;}}

		public int MaxSensorsPerVPU
		{
			get {return 4;}
		}
        public System.Drawing.Size MinResolution
		{
			get { return new System.Drawing.Size(320, 240);}
		}
        public System.Drawing.Size MaxResolution
		{
			get {return new System.Drawing.Size(352,288);}
		}
		public int MaxActiveRules
		{
			get {return -1;}
		}
        public int MaxViews
		{
			get {return 20;}
		}
	}
	internal class VEWHiResLicense : LicenseBase, IVEWLicense
	{
        public VEWHiResLicense() : base("OVVEWhr0", "2.1") { }

		public new string Mode {get{return base.Mode;}}

		public int MaxSensorsPerVPU
		{
			get {return 1;}
		}
        public System.Drawing.Size MinResolution
		{
			get { return new System.Drawing.Size(640, 480);}
		}
        public System.Drawing.Size MaxResolution
		{
			get {return new System.Drawing.Size(720, 480);}
		}
		public int MaxActiveRules
		{
			get {return -1;}
		}
        public int MaxViews
		{
			get {return 20;}
		}
	}
	internal class VEWLoResLicense : LicenseBase, IVEWLicense
	{
        public VEWLoResLicense() : base("OVVEWlr0", "2.1") { }

		public new string Mode {get{return base.Mode;}}

		public int MaxSensorsPerVPU
		{
			get {return 16;}
		}
        public System.Drawing.Size MinResolution
		{
			get { return new System.Drawing.Size(160, 120);}
		}
        public System.Drawing.Size MaxResolution
		{
			// Equal to MinResolution, so this license allows only 160x120.
			get {return new System.Drawing.Size(160, 120);}
		}
		public int MaxActiveRules
		{
			get {return -1;}
		}
        public int MaxViews
		{
			get {return 20;}
		}
	}
	internal class VEWLeaderFollowerLicense : LicenseBase, IVEWLicense
	{
        public VEWLeaderFollowerLicense() : base("OVVEWlf0", "2.1") { }

		public new string Mode {get{return base.Mode;}}

		public int MaxSensorsPerVPU
		{
			get {return 4;}
		}
        public System.Drawing.Size MinResolution
		{
			get { return new System.Drawing.Size(320, 240);}
		}
        public System.Drawing.Size MaxResolution
		{
			get {return new System.Drawing.Size(352,288);}
		}
		public int MaxActiveRules
		{
			get {return -1;}
		}
        public int MaxViews
		{
			get {return 20;}
		}
	}
	internal class VEWFlowControlLicense : LicenseBase, IVEWLicense
	{
        public VEWFlowControlLicense() : base("OVVEWfc", "2.1") { }

		public new string Mode {get{return base.Mode;}}

		public int MaxSensorsPerVPU
		{
			get {return 3;}
		}
        public System.Drawing.Size MinResolution
		{
			get { return new System.Drawing.Size(320, 240);}
		}
        public System.Drawing.Size MaxResolution
		{
			get {return new System.Drawing.Size(352,288);}
		}
		public int MaxActiveRules
		{
			get {return -1;}
		}
        public int MaxViews
		{
			get {return 20;}
		}
	}
}
