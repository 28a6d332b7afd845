  using System;
  using System.Runtime.InteropServices;

  namespace SystemInfrastructure {
    public class ODBCUtil {
      
      public const string SQL_SERVER_DRIVER_NAME = "SQL Server";
      
      public enum ODBC_REQUEST {
        ODBC_ADD_DSN = 1,
        ODBC_CONFIG_DSN = 2,
        ODBC_REMOVE_DSN = 3,
        ODBC_ADD_SYS_DSN = 4,
        ODBC_CONFIG_SYS_DSN = 5,
        ODBC_REMOVE_SYS_DSN = 6
      }

      [DllImport("ODBCCP32.dll", SetLastError = true)]
      private static extern bool SQLConfigDataSource(IntPtr hwndParent,
        int fRequest,
        string lpszDriver,
        string lpszAttributes);

      /// <summary>
      /// Creates a SQL Server System DSN with the specified database name. Because
      /// this is a system DSN, it requires Administrator priviledges. If there is
      /// an error creating the DSN, an ODBCUtilException is thrown.
      /// </summary>
      /// <param name="dsnName">The SQL Server DSN name</param>
      /// <param name="serverName">The SQL Server the DSN will use</param>
      /// <param name="defaultDB">The database to access on the SQL Server</param>
      public static void CreateSQLServerSystemDSN(string dsnName, string serverName, string defaultDB) {
        IntPtr hwndParent = IntPtr.Zero;
        int requestType   = (int)ODBC_REQUEST.ODBC_ADD_SYS_DSN;
        string driverName = SQL_SERVER_DRIVER_NAME;
        // SQLConfigDataSource takes attributes as NUL-separated key=value pairs ending in an extra
        // NUL. For example, "DSN=a\0Server=b\0DATABASE=c\0" plus the NUL the marshaller adds.
        string attributes = "DSN=" + dsnName + "\0Server=" + serverName + "\0DATABASE=" + defaultDB + "\0";

        ConfigureDataSource(hwndParent, requestType, driverName, attributes);
      }

      /// <summary>
      /// Removes the specified SQL Server System DSN. Because this is a system DSN,
      /// it requires Administrator priviledges. If there is an error creating the
      /// DSN, an ODBCUtilException is thrown.
      /// </summary>
      /// <param name="dsnName">The DSN to remove</param>
      public static void RemoveSQLServerSystemDSN(string dsnName) {
        ConfigureDataSource(IntPtr.Zero, (int)ODBC_REQUEST.ODBC_REMOVE_SYS_DSN, SQL_SERVER_DRIVER_NAME, "DSN=" + dsnName + "\0");
      }

      private static void ConfigureDataSource(IntPtr hwndParent, int fRequest, string lpszDriver, string lpszAttributes) {
        bool retVal = SQLConfigDataSource(hwndParent, fRequest, lpszDriver, lpszAttributes);
        if (!retVal) {

          // Must be read immediately after the P/Invoke, which declares SetLastError, before
          // another call overwrites it.
          int err = Marshal.GetLastWin32Error();

          // Can't do much here at this level. Just make the error available
          // to the caller.
          throw new ODBCUtilException("Error returned from SQLConfigDataSource(IntPtr, " + fRequest + ", \"" + lpszDriver + "\", \"" + lpszAttributes + "\"): error code = " + err);
        }
      }
    }

    public class ODBCUtilException: ApplicationException {
      public ODBCUtilException(string description) : base(description) {}
    }
  }
