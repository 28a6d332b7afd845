using System;
using AldeVex.Util;
using Util;
using Xunit;

namespace Foundation.Tests
{
    public class EnvironmentTests
    {
        [Fact]
        public void EnvironmentInfoAndVariables()
        {
            EnvironmentInfo info = new EnvironmentInfo();
            Assert.Equal(Environment.UserName, info.User);
            Assert.Equal(Environment.MachineName, info.Host);
            Assert.Equal(Environment.OSVersion.Platform, info.OS.Platform);
            Assert.True(info.RuntimeMemUsage > 0);

            Environment.SetEnvironmentVariable("FOUNDATION_TEST_VAR", "value");
            try
            {
                Assert.Equal("value", EnvironmentVariables.Get("FOUNDATION_TEST_VAR"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("FOUNDATION_TEST_VAR", null);
            }
            Assert.Null(EnvironmentVariables.Get("FOUNDATION_TEST_VAR"));
            Assert.Equal(Environment.GetEnvironmentVariable("PATH"), EnvironmentVariables.GetPath());

            Assert.Equal(typeof(Util.Version).Assembly.GetName().Version, Util.Version.CurrentVersion);
        }
    }
}
