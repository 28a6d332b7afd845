/*
 * Maps an application name and mode to a license class. A fixed table of ApplicationMode entries
 * holds each pair with the assembly-qualified name of its license type. GetApplicationMode finds
 * the entry, and GetLicenseType turns the stored name back into a System.Type.
 */
using AldeVex.Licensing.Application;
using AldeVex.Configuration;

namespace AldeVex.Licensing
{
    public class LicenseBaseConfig : Config
    {
        public LicenseBaseConfig()
        {
        }

        /// <summary>
        /// Scans the table in order and returns the first entry whose Application and Mode both
        /// match, or null when none does. object.Equals compares strings by value and accepts
        /// nulls, so the Forensics entry is found only with mode "" and not with null.
        /// </summary>
        public ApplicationMode GetApplicationMode(string application, string mode)
        {
            foreach (ApplicationMode appMode in this.ApplicationModes)
            {
                if (object.Equals(appMode.Application, application) && object.Equals(appMode.Mode, mode))
                {
                    return appMode;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null when no entry matches, and also when Type.GetType cannot resolve the stored
        /// name.
        /// </summary>
        public System.Type GetLicenseType(string application, string mode)
        {
            ApplicationMode appMode = GetApplicationMode(application, mode);
            if (appMode == null)
                return null;
            else
                return System.Type.GetType(appMode.LicenseTypeString);
        }

        public class ApplicationMode
        {
            public string Application;
            public string Mode;
            public string LicenseTypeString;

            public ApplicationMode() { }

            public ApplicationMode(string application, string mode, string licenseTypeString)
            {
                this.Application = application;
                this.Mode = mode;
                this.LicenseTypeString = licenseTypeString;
            }
        }

        /// <summary>
        /// Names are stored as AssemblyQualifiedName so that Type.GetType can load types that live
        /// in other assemblies.
        /// </summary>
        public ApplicationMode[] ApplicationModes = new ApplicationMode[]{
             new ApplicationMode("VEW Sensor", "Standard", typeof(VEWStandardLicense).AssemblyQualifiedName),
             new ApplicationMode("VEW Sensor", "Antipassback", typeof(VEWFlowControlLicense).AssemblyQualifiedName),
             new ApplicationMode("VEW Sensor", "HiRes", typeof(VEWHiResLicense).AssemblyQualifiedName),
             new ApplicationMode("VEW Sensor", "LoRes", typeof(VEWLoResLicense).AssemblyQualifiedName),
             new ApplicationMode("VEW Sensor", "LeaderFollower", typeof(VEWLeaderFollowerLicense).AssemblyQualifiedName),
             new ApplicationMode("Forensics", string.Empty, typeof(ForensicsLicense).AssemblyQualifiedName),
             new ApplicationMode("VEW Sensor", "VendorDefined", typeof(VendorSpecificLicense).AssemblyQualifiedName)
            };
    }
}
