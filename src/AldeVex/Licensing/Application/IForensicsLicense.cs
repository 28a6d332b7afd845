using System.Collections.Generic;
using System.Drawing;

namespace AldeVex.Licensing.Application
{
    /// <summary>
    /// Forensics-specific license
    /// </summary>
    public interface IForensicsLicense
    {
        /// <summary>
        /// List of licenses related the view count limitation on the system
        /// </summary>
        IVEWLicense[] SupportedVEWLicenses { get; }
        
        /// <summary>
        /// Indicates whether the license is metered or not.
        /// </summary>
        bool IsMetered { get; }

        /// <summary>
        /// Indicates whether the license is a commuter license.
        /// </summary>
        bool IsCommuter { get; }
    }

    /// <summary>
    /// Interface for the license file with each line relates to one VEW
    /// view mode
    /// </summary>
    public interface IVEWLicense
    {
        /// <summary>
        /// The video source mode that this license applies to
        /// </summary>
        string Mode { get; }
        
        /// <summary>
        /// Maximum sensors allowed to be connecte to the current VPU
        /// </summary>
        int MaxSensorsPerVPU { get; }
        
        /// <summary>
        /// Minimum resolution for the sensor to be connected            
        /// </summary>
        Size MinResolution { get; }
       
        /// <summary>
        /// Maximum resolution of the camera to be connected
        /// </summary>
        Size MaxResolution { get; }
        
        /// <summary>
        /// Maximum active rules allowed
        /// </summary>
        int MaxActiveRules { get; }
        
        /// <summary>
        /// Maximum views allowed
        /// </summary>
        int MaxViews { get; }
    }
}
