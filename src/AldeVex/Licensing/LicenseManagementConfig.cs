/*
 * Holds a config class that loads itself when constructed, and LicenseRenewer, which calls
 * RenewLicense on a license each time its timer elapses.
 */
using System;
using AldeVex.Configuration;


namespace AldeVex.Licensing
{
	public class LicenseManagementConfig : Config
	{
        private string LicenseServer = "{0}";

		public LicenseManagementConfig() : base(false)
		{ 
			this.TryLoad();
		}
	}

	public class LicenseRenewer : IDisposable
	{
		public static TimeSpan DefaultLicenseRenewalPeriod = TimeSpan.FromSeconds(5.0);

		private IRuntimeRenewableLicense license;

		/// <summary>
		/// The timer is created stopped with a 5000 ms interval, and callers start it through
		/// Timer. Because AutoReset defaults to true, it keeps repeating and raises Elapsed on a
		/// thread-pool thread.
		/// </summary>
		private System.Timers.Timer timer = new System.Timers.Timer(DefaultLicenseRenewalPeriod.TotalMilliseconds);

		public System.Timers.Timer Timer 
		{ 
			get { return timer; }
		}

		public LicenseRenewer(IRuntimeRenewableLicense license)
		{
			this.license = license;
			timer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed);
		}

		private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			if (this.license != null) {
				this.license.RenewLicense();
			}
		}

		#region implementation IDisposable

		public void Dispose()
		{
			timer.Dispose();
		}

		#endregion
	}
}
