/*
 * Runs the licence API where every request is refused and checks what the refusals carry: error
 * code, message, inner SentinelLMException with its feature and version, and the global server
 * left as it was. Also checks that each error type has its own message and that LicenseRenewer
 * renews on its timer.
 */
using System;
using System.Threading;
using AldeVex.Licensing;
using AldeVex.Licensing.Provider;
using Xunit;

namespace Foundation.Tests
{
    // Against stubs/SafeNet/SLM.cs, a licence server that always refuses.
    public class LicensingTests
    {
        /// <summary>
        /// Asserts that the provider's exception is the inner cause and returns it for its Feature
        /// and Version.
        /// </summary>
        static SentinelLMException Provider(LicenseException e)
        {
            return Assert.IsType<SentinelLMException>(e.InnerException);
        }

        [Fact]
        public void EveryProductLicenceIsRefusedWithTheResourceMessage()
        {
            foreach (LicenseBaseConfig.ApplicationMode m in LicenseBase.Config.ApplicationModes)
            {
                // VendorDefined modes are left to the vendor-specific test below.
                if (m.Mode == "VendorDefined") continue;
                string server = LicenseBase.GetGlobalLicenseServer();
                var le = Assert.Throws<LicenseException>(() => LicenseBase.CreateLicense(m.Application, m.Mode));
                Assert.Equal(LicenseException.ErrorType.NO_LICENSES_AVAILABLE, le.ErrorCode);
                Assert.StartsWith("No licenses are available: SentinelLM 7.3 Failed to acquire license", le.Message);
                Assert.False(string.IsNullOrEmpty(Provider(le).Feature));
                // Forensics tries the local server first and puts the global one back.
                Assert.Equal(server, LicenseBase.GetGlobalLicenseServer());
            }
        }

        [Fact]
        public void VendorSpecificLicenceRequestsTheVendorModeAsFeature()
        {
            // The vendor mode passed in comes back as the requested feature, with version 00.
            var p = Provider(Assert.Throws<LicenseException>(() => LicenseBase.CreateLicenseVendorSpecific("VEW Sensor", "Standard", "OVvendor")));
            Assert.Equal("OVvendor", p.Feature);
            Assert.Equal("00", p.Version);
        }

        [Fact]
        public void UnknownApplicationHasNoLicenceType()
        {
            Assert.Throws<TypeLoadException>(() => LicenseBase.CreateLicense("VEW Sensor", "NoSuchMode"));
        }

        [Fact]
        public void EachErrorTypeHasItsOwnResourceMessage()
        {
            // Each error type's message must end with the cause's text and differ from all the
            // others.
            System.Collections.Generic.List<string> seen = new System.Collections.Generic.List<string>();
            foreach (LicenseException.ErrorType t in Enum.GetValues(typeof(LicenseException.ErrorType)))
            {
                string m = LicenseException.GetErrorMessageForType(t, new Exception("cause"));
                Assert.EndsWith(": cause", m);
                Assert.DoesNotContain(m, seen);
                seen.Add(m);
            }
        }

        /// <summary>
        /// Signals an event on each renewal so the test can wait for the first.
        /// </summary>
        class CountingLicense : IRuntimeRenewableLicense
        {
            public readonly ManualResetEvent Renewed = new ManualResetEvent(false);
            public ILicenseInfo LicenseInfo { get { return null; } }
            public void RenewLicense() { Renewed.Set(); }
            public void Dispose() { }
        }

        [Fact]
        public void RenewerRenewsOnItsTimer()
        {
            var lic = new CountingLicense();
            using (var r = new LicenseRenewer(lic))
            {
                // The renewer doesn't start its timer itself; a 20 ms interval and a 3 second wait
                // bound the test's run.
                Assert.False(r.Timer.Enabled);
                r.Timer.Interval = 20;
                r.Timer.Start();
                Assert.True(lic.Renewed.WaitOne(3000));
            }
        }
    }
}
