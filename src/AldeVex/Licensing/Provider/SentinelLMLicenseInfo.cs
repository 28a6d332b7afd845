/*
 * Mutable holder for one Sentinel LM license's feature, version, vendor text, and acquisition and
 * renewal times, exposed through ILicenseInfo. It makes no licensing calls itself.
 */
using System;

namespace AldeVex.Licensing.Provider
{
	public class SentinelLMLicenseInfo : ILicenseInfo
	{
		/// <summary>
		/// Both times start at DateTime.MinValue and keep that value until a caller assigns them.
		/// </summary>
		private DateTime acquired = DateTime.MinValue;
		private DateTime renewed = DateTime.MinValue;

		private string feature;
		private string version;
		private string vendorInfo;

		#region implementation ILicenseInfo

        /// <summary>
        /// Null fields print as empty text between the quotes.
        /// </summary>
        public override string ToString()
        {
            return string.Format("SentinelLMLicenseInfo: feature='{0}'; version='{1}'; vendorInfo='{2}'", feature, version, vendorInfo);
        }

        public string FeatureName
        {
            get { return feature; }
            set { this.feature = value; }
        }
        public string FeatureVersion
        {
            get { return version; }
            set { this.version = value; }
        }
        public string VendorInfo
        {
            get { return vendorInfo; }
            set { this.vendorInfo = value; }
        }
        public DateTime Acquired
        {
            get { return acquired; }
            set { this.acquired = value; }
        }
        public DateTime Renewed
        {
            get { return renewed; }
            set { this.renewed = value; }
        }

		#endregion
	}
}
