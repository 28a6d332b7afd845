using System;
using System.Reflection;
using System.Threading;
using AldeVex.Licensing;
using AldeVex.Licensing.Provider;
using Xunit;

namespace Foundation.Tests
{
    // Against stubs/SafeNet/SLM.cs, a licence server that always refuses.
    public class LicensingTests
    {
        static SentinelLMException Provider(LicenseException e)
        {
            return Assert.IsType<SentinelLMException>(e.InnerException);
        }

        [Fact]
        public void EveryProductLicenceIsRefusedWithTheResourceMessage()
        {
            foreach (LicenseBaseConfig.ApplicationMode m in LicenseBase.Config.ApplicationModes)
            {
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
        public void SimpleLicenceRefusalCarriesFeatureVersionAndServers()
        {
            var e = Assert.Throws<LicenseException>(() => new SentinelLMSimpleLicense("Feat", "1.0"));
            Assert.Equal(LicenseException.ErrorType.NO_LICENSES_AVAILABLE, e.ErrorCode);
            var p = Provider(e);
            Assert.Equal("Feat", p.Feature);
            Assert.Equal("1.0", p.Version);
            Assert.NotNull(p.Servers);
            Assert.Contains("No license available", p.ServiceMessage);
        }

        [Fact]
        public void ContactServerIsKeptAndNoneIsNull()
        {
            string before = SentinelLM.GetContactServer();
            try
            {
                SentinelLM.SetContactServer(null);
                Assert.Null(SentinelLM.GetContactServer());
                LicenseBase.SetGlobalLicenseServer("srv1");
                Assert.Equal("srv1", LicenseBase.GetGlobalLicenseServer());
            }
            finally
            {
                SentinelLM.SetContactServer(before);
            }
        }

        [Fact]
        public void FindServersFindsNoServer()
        {
            var e = Assert.Throws<LicenseException>(() => SentinelLM.FindServers("Feat", "1.0"));
            Assert.Equal(LicenseException.ErrorType.CANNOT_ACCESS_LICENSE_SERVER, e.ErrorCode);
            Assert.StartsWith("Cannot access the license server: SentinelLM 7.3 Failed to discover servers", e.Message);
        }

        [Fact]
        public void FeatureCallsAndHandlesAreRefused()
        {
            Action[] calls = {
                () => SentinelLM.AddFeatureToServer("lic"),
                () => SentinelLM.AddFeatureToServerAndFile("lic"),
                () => SentinelLM.RemoveFeatureFromServer("Feat", "1.0"),
                () => SentinelLM.Update(1),
                () => SentinelLM.GetLockString(),
            };
            foreach (Action call in calls)
            {
                var e = Assert.Throws<LicenseException>(call);
                Assert.Equal(LicenseException.ErrorType.VENDOR_SPECIFIC, e.ErrorCode);
                Assert.StartsWith("The license manager reported an error: SentinelLM 7.3 Failed to ", e.Message);
            }
        }

        [Fact]
        public void EachErrorTypeHasAResourceMessage()
        {
            foreach (LicenseException.ErrorType t in Enum.GetValues(typeof(LicenseException.ErrorType)))
            {
                string m = LicenseException.GetErrorMessageForType(t, new Exception("cause"));
                Assert.EndsWith(": cause", m);
                Assert.True(m.Length > 10, m);
            }
        }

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
                Assert.False(r.Timer.Enabled);
                r.Timer.Interval = 20;
                r.Timer.Start();
                Assert.True(lic.Renewed.WaitOne(3000));
            }
        }
    }
}
