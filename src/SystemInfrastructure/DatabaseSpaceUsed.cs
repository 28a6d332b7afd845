using System;
using System.Data.SqlClient;

namespace SystemInfrastructure
{
    /// <summary>
    /// Utility class providing machinery to access the database size information
    /// </summary>
    public class DatabaseSpaceUsed
    {
        /// <summary>
        /// Run as plain command text. With no arguments it reports the connection's current
        /// database, and the first row holds name, size and unallocated space.
        /// </summary>
        const string spaceUsedStatement = "sp_spaceused";

        /// <summary>
        /// Parse a string as KB, MB, or bytes and return a numeric value
        /// </summary>
        /// <param name="s">The string to parse</param>
        /// <returns>Returns a long representing the numeric value in bytes</returns>
        public static long ParseBytes( string s )
        {
            // For example, "12.50 MB" gives 12.5 × 1024 × 1024 = 13107200 and "512 KB" gives
            // 524288. A string with no space gives -1.
            string[] parts = s.Split( ' ' );

            // Convert the string to the numeric value.
            if( parts.Length > 1 )
            {
                double n      = Convert.ToDouble( parts[ 0 ] );
                // The last part is taken as the suffix, so "12.50  MB" with a doubled space still
                // reads "MB".
                string suffix = parts[ parts.Length-1 ].ToLower();
                switch( suffix )
                {
                    case "kb":
                        return (long)( n * 1024 );
                    case "mb":
                        return (long)( n * 1024 * 1024 );
                    default:
                        // Any other suffix is treated as a plain byte count.
                        return (long)n;
                }
            }

            return -1;
        }

        // DB Size used fields
        string databaseName = string.Empty;
        string databaseSize = string.Empty;
        string unallocatedSpace = string.Empty;     // unallocated space available

        /// <summary>
        /// The name of the database considered
        /// </summary>
        public string DatabaseName
        {
            get{ return databaseName; }
        }

        /// <summary>
        /// The total space available in bytes
        /// </summary>
        public long DatabaseSize
        {
            // Parsed again on each read. The value is -1 when the stored string has no unit part.
            get{ return ParseBytes( databaseSize ); }
        }

        /// <summary>
        /// Available space in bytes
        /// </summary>
        public long UnallocatedSpace
        {
            get{ return ParseBytes( unallocatedSpace ); }
        }

        /// <summary>
        /// Expects at least three string columns in the order name, size, unallocated. Anything
        /// else makes the casts throw.
        /// </summary>
        public DatabaseSpaceUsed( object[] values ) : this( (string)values[0], (string)values[1], (string)values[2] )
        {}

        public DatabaseSpaceUsed( string dbname, string dbsize, string unallocated )
        {
            databaseName = dbname;
            databaseSize = dbsize;
            unallocatedSpace = unallocated;
        }

        public override string ToString()
        {
            return string.Format( "{0} ({1} bytes used, {2} bytes unallocated)", 
                databaseName, 
                DatabaseSize,
                UnallocatedSpace );
        }

        /// <summary>
        /// Get information about the database size as a static form.  Require a server string,
        /// installation key.
        /// </summary>
        /// <param name="server">The server's name or IP address</param>
        /// <param name="installKey">The installation key on which to base authentication.</param>
        /// <returns>Returns a DatabaseSpaceUsed corresponding to the indicated database (client_data) </returns>
        public static DatabaseSpaceUsed GetDatabaseSpaceUsed( string server, string installKey )
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.UserID         = "sa";
            builder.Password       = installKey;
            // Connects to a named instance on the given server.
            builder.DataSource     = server + "\\obvserver";
            builder.InitialCatalog = "objectstore";

            string connectionString = builder.ConnectionString;
            return GetDatabaseSpaceUsed( connectionString );
        }

        /// <summary>
        /// Get additional information about the database size as an ADO connection string.
        /// </summary>
        /// <param name="connectionString">The connection string upon which to connect.</param>
        /// <returns>Returns a database size object, or null if no response or pathological error is 
        /// encountered.</returns>
        public static DatabaseSpaceUsed GetDatabaseSpaceUsed( string connectionString )
        {
            DatabaseSpaceUsed result = null;

            // The connection is closed in finally even when Open or the query throws. Those
            // exceptions still propagate, and null is returned only when no row comes back.
            SqlConnection connection = new SqlConnection( connectionString );
            try
            {
                SqlCommand command = new SqlCommand( spaceUsedStatement, connection );

                connection.Open();

                SqlDataReader reader = command.ExecuteReader();
                if( reader.Read() )
                {
                    object[] values = new object[ reader.FieldCount ];
                    reader.GetValues( values );
                    result = new DatabaseSpaceUsed( values );
                }
            }
            finally
            {
                connection.Close();
            }

            return result;
        }
    }
}
