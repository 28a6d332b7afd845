/*
 * Checks that EnvironmentVariables.Get reads the live process environment, and gives null once the
 * variable is removed.
 */
using System;
using Util;
using Xunit;

namespace Foundation.Tests
{
    public class EnvironmentTests
    {
        [Fact]
        public void EnvironmentVariablesReadTheProcessEnvironment()
        {
            Environment.SetEnvironmentVariable("FOUNDATION_TEST_VAR", "value");
            try
            {
                Assert.Equal("value", EnvironmentVariables.Get("FOUNDATION_TEST_VAR"));
            }
            finally
            {
                // Setting null deletes the variable, and doing it in finally cleans up even after
                // a failure.
                Environment.SetEnvironmentVariable("FOUNDATION_TEST_VAR", null);
            }
            Assert.Null(EnvironmentVariables.Get("FOUNDATION_TEST_VAR"));
        }
    }
}
