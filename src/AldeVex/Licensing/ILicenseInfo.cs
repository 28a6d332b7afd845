using System;

namespace AldeVex.Licensing
{
    /// <summary>
    /// This interface describes the desired interactions with the license
    /// unlocking component to retrieve and renew runtime licenses.
    /// </summary>
    public interface IRuntimeRenewableLicense : IDisposable
    {
        /// <summary>
        /// Report various information about the license.
        /// </summary>
        ILicenseInfo LicenseInfo { get; }

        /// <summary>
        /// Renew the license. This should generally only be called when
        /// the license is no longer valid.
        /// </summary>
        void RenewLicense();
    }

    /// <summary>
    /// This interface is used to represent basic information about the
    /// license.
    /// </summary>
    public interface ILicenseInfo
    {
        /// <summary>
        /// The name of the feature being licensed
        /// </summary>
        string FeatureName { get; }

        /// <summary>
        /// The version of the feature being licensed
        /// </summary>
        string FeatureVersion { get; }

        /// <summary>
        /// Vendor-specific text of interest
        /// </summary>
        string VendorInfo { get; }

        /// <summary>
        /// The time of the first license acquisition
        /// </summary>
        DateTime Acquired { get; }

        /// <summary>
        /// The last time the license was renewed
        /// </summary>
        DateTime Renewed { get; }
    }
}
