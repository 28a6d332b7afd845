/*
 * Supplies a fixed set of limits through IVEWLicense: every property returns a constant, so
 * instances differ only in the feature name and version passed on to LicenseBase.
 */
using System.Drawing;

namespace AldeVex.Licensing
{
	namespace Application
	{
		/// <summary>
		/// Limits the resolutions accepted by ProViewer.
		/// </summary>
		internal class VendorSpecificLicense : LicenseBase, IVEWLicense
		{
            /// <summary>
            /// Both arguments go straight to the base constructor, and the class keeps no state of
            /// its own.
            /// </summary>
            public VendorSpecificLicense(string featureName, string version)
                : base(featureName, version)
			{
			}

            #region IVEWLicense Members

            public int MaxSensorsPerVPU
            {
                get
                {
                    return 99;
                }
            }

            public Size MinResolution
            {
                get
                {
                    return new Size(320, 240);
                }
            }

            public Size MaxResolution
            {
                get
                {
                    // This is only 32 pixels wider and 48 taller than MinResolution, so the
                    // accepted size window is narrow.
                    return new Size(352, 288);
                }
            }

            public int MaxActiveRules
            {
                get
                {
                    return -1;
                }
            }

            public int MaxViews
            {
                get
                {
                    return 20;
                }
            }

            #endregion
        }
	}
}
