/*
 * Tests the text forms and equality of SqlConnectionString, and the size parsing and row reading
 * of DatabaseSpaceUsed.
 */
using System;
using System.Net;
using SystemInfrastructure;
using Xunit;

namespace Foundation.Tests
{
    public class DatabaseTests
    {
        [Fact]
        public void SqlConnectionStringForms()
        {
            // An instance alone is put on the local host, named through Dns.GetHostName. No user
            // means Integrated Security=SSPI.
            Assert.Equal(@"Server=" + Dns.GetHostName() + @"\inst;Integrated Security=SSPI", new SqlConnectionString("inst").ToString());
            Assert.Equal(@"Server=host\inst;Integrated Security=SSPI", new SqlConnectionString("inst", "host").ToString());
            // A user with a null password gives an empty "Password=".
            Assert.Equal(@"Server=host\inst;User ID=sa;Password=", new SqlConnectionString("sa", null, "inst", "host").ToString());

            SqlConnectionString login = new SqlConnectionString("sa", "pw", "inst", "h");
            // Building from another connection string appends the extra parts in order, each after
            // a ';'.
            Assert.Equal(@"Server=h\inst;User ID=sa;Password=pw;Database=db;Connect Timeout=5",
                new SqlConnectionString(login, "Database=db", "Connect Timeout=5").ToString());
            Assert.Equal(@"Server=h\inst;Integrated Security=SSPI;Database=db",
                new SqlConnectionString(new SqlConnectionString("inst", "h"), "Database=db").ToString());
            // The cast picks the single-string constructor, and a null instance throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => new SqlConnectionString((string)null));

            // A null user equals integrated security, but host names compare case-sensitively.
            Assert.True(new SqlConnectionString("inst", "h").Equals(new SqlConnectionString((string)null, null, "inst", "h")));
            Assert.False(new SqlConnectionString("inst", "h").Equals(new SqlConnectionString("inst", "H")));
        }

        [Fact]
        public void DatabaseSpaceUsedParsesSpUsedStrings()
        {
            // MB and KB are binary: 12.5 × 1048576 = 13107200 and 3 × 1024 = 3072. Text that
            // cannot be parsed gives -1.
            Assert.Equal(13107200L, DatabaseSpaceUsed.ParseBytes("12.50 MB"));
            Assert.Equal(3072L, DatabaseSpaceUsed.ParseBytes("3 KB"));
            Assert.Equal(100L, DatabaseSpaceUsed.ParseBytes("100 bytes"));
            Assert.Equal(-1L, DatabaseSpaceUsed.ParseBytes("garbage"));

            // The row holds the name, the size used and the unallocated size; 1.25 MB is 1310720
            // bytes.
            DatabaseSpaceUsed used = new DatabaseSpaceUsed(new object[] { "objectstore", "12.50 MB", "1.25 MB" });
            Assert.Equal("objectstore", used.DatabaseName);
            Assert.Equal("objectstore (13107200 bytes used, 1310720 bytes unallocated)", used.ToString());
        }
    }
}
