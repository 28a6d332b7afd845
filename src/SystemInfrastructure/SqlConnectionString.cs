  /*
   * Builds SQL Server connection strings from host, instance and either Windows or SQL login, and
   * runs SQL scripts over them. SqlScriptRunner renders a SqlConnectionString with ToString, opens
   * one connection per script, and runs each ';'-separated piece as its own command.
   */
  using System;
  using System.Text;
  using System.Net;
  using System.Data.SqlClient;
  using System.IO;

  namespace SystemInfrastructure {
    public sealed class SqlConnectionString {
      private enum LoginMode {TRUSTED_CONNECTION, SQL_LOGIN};

      private string mHostname;
      private string mInstance;
      private string mUsername;
      private string mPassword;
      private LoginMode mLoginMode;
      private string mCustom = string.Empty;

      /// <summary>
      /// Without a username the login is Windows integrated security; a null hostname is replaced
      /// by the local machine name at construction.
      /// </summary>
      public SqlConnectionString(string instance) : this((string)null, null, instance, null) {} // TRUSTED_CONNECTION
      public SqlConnectionString(string instance, string hostname) : this((string)null, null, instance, hostname) {} // TRUSTED_CONNECTION
      public SqlConnectionString(string username, string password, string instance) : this(username, password, instance, null) {} // SQL_LOGIN with local hostname
      public SqlConnectionString(string username, string password, string instance, string hostname) {
        if (instance == null)
          throw new ArgumentException("Must provide at least a database instance name", "instance");
        mInstance = instance;

        if (hostname == null)
          mHostname = Dns.GetHostName();
        else
          mHostname = hostname;

        if (username == null) {
          mLoginMode = LoginMode.TRUSTED_CONNECTION;
        } else {
          mLoginMode = LoginMode.SQL_LOGIN;

          mUsername = username;

          // A null password becomes an empty string, so ToString writes "Password=" with no value.
          if (password == null)
            mPassword = string.Empty;
          else
            mPassword = password;
        }
      }
      /// <summary>
      /// Copies the login, instance and hostname of the source, then appends the given properties;
      /// custom properties already on the source are not carried over.
      /// </summary>
      public SqlConnectionString(SqlConnectionString sqlConnString, params string[] customProperties) : this(sqlConnString.mUsername, sqlConnString.mPassword, sqlConnString.mInstance, sqlConnString.mHostname) {
        AppendProperties(customProperties);
      }

      /// <summary>
      /// Example: host "db1", instance "INST", no username and custom "Database=Main" gives
      /// "Server=db1\INST;Integrated Security=SSPI;Database=Main".
      /// </summary>
      public override string ToString() {
        StringBuilder connectionString = new StringBuilder();

        if (mLoginMode == LoginMode.SQL_LOGIN)
          connectionString.AppendFormat("Server={0}\\{1};User ID={2};Password={3}", mHostname, mInstance, mUsername, mPassword);
        else
          connectionString.AppendFormat(@"Server={0}\{1};Integrated Security=SSPI", mHostname, mInstance);

        if (mCustom != string.Empty)
          connectionString.Append(mCustom);

        return connectionString.ToString();
      }
      /// <summary>
      /// Two instances are equal when their rendered strings match exactly, so the same properties
      /// in another order are unequal.
      /// </summary>
      public override bool Equals(object obj) {
        SqlConnectionString objCast = obj as SqlConnectionString;

        if (objCast == null)
          return false;
        return this.ToString().Equals(objCast.ToString());
      }
      public override int GetHashCode() {
        return this.ToString().GetHashCode();
      }

      /// <summary>
      /// Each property is prefixed with ';', so {"A=1","B=2"} adds ";A=1;B=2" after any earlier
      /// custom text.
      /// </summary>
      private void AppendProperties(params string[] customProperties) {
        if (customProperties.Length > 0) {
          StringBuilder sb = new StringBuilder(mCustom);

          foreach (string s in customProperties)
            sb.AppendFormat(";{0}", s);

          mCustom = sb.ToString();
        }
      }
    }

    public sealed class SqlScriptRunner {
      private SqlConnectionString mSqlConnString;
      private bool mThrowSqlExceptions = true;

      public SqlScriptRunner(SqlConnectionString sqlConnString) {
        mSqlConnString = sqlConnString;
      }

      public bool ThrowSqlExceptions {
        get {return mThrowSqlExceptions;}
        set {mThrowSqlExceptions = value;}
      }
      public SqlConnectionString ConnectionString {
        get {return mSqlConnString;}
      }

      /// <summary>
      /// Each key is replaced by its value everywhere in the script, in the collection's key order;
      /// text produced by one replacement can be changed again by a later key.
      /// </summary>
      public void RunFromFileWithSubstitution(string scriptPath, System.Collections.Specialized.NameValueCollection mapping) {
        string script = ReadScriptFromFile(scriptPath);

        foreach (string key in mapping.Keys) 
          script = script.Replace(key, mapping[key]);

        ExecuteScript(script);        
      }
      public void RunFromFile(string scriptPath) {
        ExecuteScript(ReadScriptFromFile(scriptPath)); 
      }
      public void Run(string script) {
        ExecuteScript(script);
      }

      private string ReadScriptFromFile(string scriptPath) {
        StreamReader sr = File.OpenText(scriptPath);
        string tmp = sr.ReadToEnd();
        sr.Close();
        
        return tmp;
      }
      /// <summary>
      /// The script is split at every ';' and each trimmed, non-blank piece runs in turn on one
      /// connection. With ThrowSqlExceptions false, a failing piece is skipped and later pieces
      /// still run.
      /// </summary>
      private void ExecuteScript(string queryText) {
        using (SqlConnection connection = new SqlConnection(ConnectionString.ToString()))
        using (SqlCommand statement = new SqlCommand()) {

          connection.Open();
          statement.Connection = connection;

          string[] commandBatch = queryText.Split(new char[]{';'});

          for (int i = 0; i < commandBatch.Length; i++) {
            string command = commandBatch[i].Trim();
            if (command != string.Empty) {

              statement.CommandText = command;
              try {
                statement.ExecuteNonQuery();
              } catch (SqlException sqlEx) {
                if (mThrowSqlExceptions)
                  throw sqlEx;
              }
            }
          }
          // A thrown error also closes the connection and disposes the command, as it leaves the
          // using blocks.
          connection.Close();
        }
      }
    }
  }
