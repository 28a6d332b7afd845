  /*
   * Keeps .NET objects as XML in the SQL Server Objects table, each row tagged with its type's
   * assembly-qualified name and an optional key. One connection and one SqlDataAdapter, whose
   * insert, update and delete commands are built in InitSqlClient, move rows between the database
   * and the in-memory ObjectDataStore DataSet. Each Query overload swaps in its own SelectCommand,
   * clears and refills the DataSet, and deserializes every loaded row. Store serializes an object,
   * finds any existing row by type and key, adds or edits a DataSet row and, unless a batch is
   * running, sends the changes through the adapter.
   */
  using System;

  using System.Data;
  using System.Data.SqlClient;
  using System.IO;
  using System.Xml.Serialization;

  namespace SystemInfrastructure {
    public class ObjectStore {
      /// <summary>
      /// Retry count and delay that TestDataBaseConnectivity hands to
      /// Util.BoundedResilientOperation; they are static, so a change affects every later call in
      /// the process (defaults 3 tries, 3 seconds).
      /// </summary>
      public static TimeSpan InitialDBConnectRetryDelay { get { return mInitialDBConnectRetryDelay; } set { mInitialDBConnectRetryDelay = value; } }
      public static int InitialDBConnectRetries { get { return mInitialDBConnectRetries; } set { mInitialDBConnectRetries = value; } }
      private static TimeSpan mInitialDBConnectRetryDelay = TimeSpan.FromSeconds(3);
      private static int mInitialDBConnectRetries = 3;
      public static readonly string SqlDateTimeFormat = "MM/dd/yyyy HH:mm:ss.fff";
      public static readonly ObjectQueryLimits DefaultLimits = new ObjectQueryLimits(1000);
      public delegate void QueryResultsAvailableEventHandler(object sender, QueryResultsEvenArgs e);
      public enum OptimizationType { None, Reads, Writes }
      public OptimizationType Optimization = OptimizationType.None;
      
      /// <summary>
      /// The one connection shared by the adapter's commands, the Query commands and
      /// FindByTypeAndKey; the adapter opens and closes it around Fill and Update when it is
      /// closed.
      /// </summary>
      protected System.Data.SqlClient.SqlConnection ObjectStoreSqlConnection;
      private SqlDataAdapter ObjectStoreDataAdapter;
      private SqlCommand ObjectStoreSelectCommand;
      private SqlCommand ObjectStoreInsertCommand;
      private SqlCommand ObjectStoreUpdateCommand;
      private SqlCommand ObjectStoreDeleteCommand;

      /// <summary>
      /// Typed view of mDataStore; the "as" cast yields null if mDataStore holds a DataSet of
      /// another type.
      /// </summary>
      public IO.Data.ObjectDataStore ObjectDataStore { get { return mDataStore as IO.Data.ObjectDataStore; } }
      protected System.Data.DataSet mDataStore = null;

      public string ConnectionString = "";
      
      private bool batchUpdate = false;
      /// <summary>
      /// Reused for every FindByTypeAndKey call; its parameters are cleared and re-added each time,
      /// so no values carry over between lookups.
      /// </summary>
      private SqlCommand  findByTypeAndKeySelectCommand = new System.Data.SqlClient.SqlCommand("SELECT * FROM Objects WHERE (Type=@Type) AND ([Key]=@Key_param)");
      
      public ObjectStore(string connectionString) {
        InitSqlClient(connectionString);
      }
      protected virtual void OnFillError(object sender, System.Data.FillErrorEventArgs e) {}
      protected virtual void OnRowUpdating(object sender, SqlRowUpdatingEventArgs e) {}
      protected virtual void OnRowUpdated(object sender, SqlRowUpdatedEventArgs e) {}
      /// <summary>
      /// Clearing first means the DataSet holds only the rows of the latest query, and any row
      /// changes not yet sent by UpdateDataSource are dropped.
      /// </summary>
      protected virtual void FillDataSource() {
        try {
        ObjectDataStore.Clear();
        ObjectStoreDataAdapter.Fill(ObjectDataStore); 
        } catch(SqlException ) {
          throw;
        }
      }

      /// <summary>
      /// Builds the connection and the four adapter commands once, then runs an initial query;
      /// mDataStore is only created if no DataSet was set before.
      /// </summary>
      protected virtual void InitSqlClient(string connection) {
        if (mDataStore == null) mDataStore = new IO.Data.ObjectDataStore();
        ConnectionString = connection;
        this.ObjectStoreSelectCommand = new System.Data.SqlClient.SqlCommand();
        this.ObjectStoreSqlConnection = new System.Data.SqlClient.SqlConnection();
        this.ObjectStoreInsertCommand = new System.Data.SqlClient.SqlCommand();
        this.ObjectStoreUpdateCommand = new System.Data.SqlClient.SqlCommand();
        this.ObjectStoreDeleteCommand = new System.Data.SqlClient.SqlCommand();
        this.ObjectStoreDataAdapter = new System.Data.SqlClient.SqlDataAdapter();
        // 
        // ObjectStoreSelectCommand
        // 
        this.ObjectStoreSelectCommand.CommandText = "SELECT ObjectID, CreationDate, LeaseExpires, CreatorID, Type, [Key], XMLData, Data" +
          " FROM Objects";
        this.ObjectStoreSelectCommand.Connection = this.ObjectStoreSqlConnection;
        // 
        // ObjectStoreSqlConnection
        // 
        this.ObjectStoreSqlConnection.ConnectionString = connection;
        // 
        // ObjectStoreInsertCommand
        // 
        this.ObjectStoreInsertCommand.CommandText = @"INSERT INTO Objects(CreationDate, LeaseExpires, CreatorID, Type, [Key],
                          XMLData, Data) 
						VALUES (@CreationDate, @LeaseExpires, @CreatorID, @Type, @Param1, @XMLData, @Data); 
             SELECT ObjectID, CreationDate, LeaseExpires, CreatorID, Type, [Key], XMLData, 
                          Data FROM Objects WHERE (ObjectID = @@IDENTITY)";
        // The INSERT ends with a SELECT of the row at @@IDENTITY, so after Update the adapter
        // copies the database-generated ObjectID and other columns back into the new DataRow.
        this.ObjectStoreInsertCommand.Connection = this.ObjectStoreSqlConnection;
        this.ObjectStoreInsertCommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CreationDate", System.Data.SqlDbType.DateTime, 8, "CreationDate"));
        this.ObjectStoreInsertCommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@LeaseExpires", System.Data.SqlDbType.DateTime, 8, "LeaseExpires"));
        this.ObjectStoreInsertCommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CreatorID", System.Data.SqlDbType.Decimal, 9, System.Data.ParameterDirection.Input, false, ((System.Byte)(18)), ((System.Byte)(0)), "CreatorID", System.Data.DataRowVersion.Current, null));
        this.ObjectStoreInsertCommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Type", System.Data.SqlDbType.NVarChar, 250, "Type"));
        // @Param1 takes its value from the row's Key column as sql_variant, so keys of different
        // SQL types share one column.
        this.ObjectStoreInsertCommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Param1", System.Data.SqlDbType.Variant, 8016, "Key"));
        this.ObjectStoreInsertCommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@XMLData", System.Data.SqlDbType.NText, int.MaxValue, "XMLData"));
        this.ObjectStoreInsertCommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Data", System.Data.SqlDbType.VarBinary, int.MaxValue, "Data"));
        // 
        // ObjectStoreUpdateCommand
        // 
        this.ObjectStoreUpdateCommand.CommandText = @"UPDATE Objects SET CreationDate = @CreationDate, LeaseExpires = @LeaseExpires, 
                          CreatorID = @CreatorID, Type = @Type, [Key] = @Param2, XMLData = @XMLData, 
                          Data = @Data WHERE (ObjectID = @Original_ObjectID) AND (CreationDate = @Original_CreationDate) AND 
                          (CreatorID = @Original_CreatorID OR @Original_CreatorID IS NULL AND 
                          CreatorID IS NULL) AND ([Key] = @Original_Key OR @Original_Key IS NULL AND 
                          [Key] IS NULL) AND (LeaseExpires = @Original_LeaseExpires OR @Original_LeaseExpires IS NULL AND 
                          LeaseExpires IS NULL) AND (Type = @Original_Type); 
                          SELECT ObjectID, CreationDate, LeaseExpires, CreatorID, Type, [Key], 
                          XMLData, Data FROM Objects WHERE (ObjectID = @ObjectID)";
        // The UPDATE keys on the Original values of the row, so it only changes a database row
        // still equal to what was loaded; when no row is affected the adapter throws
        // DBConcurrencyException. The trailing SELECT refreshes the DataRow afterwards.
        this.ObjectStoreUpdateCommand.Connection = this.ObjectStoreSqlConnection;

        this.ObjectStoreUpdateCommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CreationDate", System.Data.SqlDbType.DateTime, 8, "CreationDate"));
        this.ObjectStoreUpdateCommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@LeaseExpires", System.Data.SqlDbType.DateTime, 8, "LeaseExpires"));
        this.ObjectStoreUpdateCommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CreatorID", System.Data.SqlDbType.Decimal, 9, System.Data.ParameterDirection.Input, false, ((System.Byte)(18)), ((System.Byte)(0)), "CreatorID", System.Data.DataRowVersion.Current, null));
        this.ObjectStoreUpdateCommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Type", System.Data.SqlDbType.NVarChar, 250, "Type"));
        this.ObjectStoreUpdateCommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Param2", System.Data.SqlDbType.Variant, 8016, "Key"));
        this.ObjectStoreUpdateCommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@XMLData", System.Data.SqlDbType.NText, int.MaxValue, "XMLData"));
        this.ObjectStoreUpdateCommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Data", System.Data.SqlDbType.VarBinary, int.MaxValue, "Data"));
        // Original_* parameters read DataRowVersion.Original, the values as filled; the paired "X
        // IS NULL AND @X IS NULL" tests let nullable CreatorID, Key and LeaseExpires match when
        // both sides are NULL.
        this.ObjectStoreUpdateCommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_ObjectID", System.Data.SqlDbType.Decimal, 9, System.Data.ParameterDirection.Input, false, ((System.Byte)(18)), ((System.Byte)(0)), "ObjectID", System.Data.DataRowVersion.Original, null));
        this.ObjectStoreUpdateCommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_CreationDate", System.Data.SqlDbType.DateTime, 8, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "CreationDate", System.Data.DataRowVersion.Original, null));
        this.ObjectStoreUpdateCommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_CreatorID", System.Data.SqlDbType.Decimal, 9, System.Data.ParameterDirection.Input, false, ((System.Byte)(18)), ((System.Byte)(0)), "CreatorID", System.Data.DataRowVersion.Original, null));
        this.ObjectStoreUpdateCommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_Key", System.Data.SqlDbType.Variant, 8016, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "Key", System.Data.DataRowVersion.Original, null));
        this.ObjectStoreUpdateCommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_LeaseExpires", System.Data.SqlDbType.DateTime, 8, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "LeaseExpires", System.Data.DataRowVersion.Original, null));
        this.ObjectStoreUpdateCommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_Type", System.Data.SqlDbType.NVarChar, 250, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "Type", System.Data.DataRowVersion.Original, null));
        this.ObjectStoreUpdateCommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ObjectID", System.Data.SqlDbType.Decimal, 9, System.Data.ParameterDirection.Input, false, ((System.Byte)(18)), ((System.Byte)(0)), "ObjectID", System.Data.DataRowVersion.Current, null));

        // ObjectStoreDeleteCommand
        // 
        this.ObjectStoreDeleteCommand.CommandText = @"DELETE FROM Objects WHERE (ObjectID = @Original_ObjectID) AND (CreationDate = @Original_CreationDate) AND 
                          (CreatorID = @Original_CreatorID OR @Original_CreatorID IS NULL AND 
                          CreatorID IS NULL) AND ([Key] = @Original_Key OR @Original_Key IS NULL AND 
                          [Key] IS NULL) AND (LeaseExpires = @Original_LeaseExpires OR @Original_LeaseExpires IS NULL AND 
                          LeaseExpires IS NULL) AND (Type = @Original_Type)";
        // Delete uses the same original-value match as the update, so a row changed in the
        // database since it was loaded is not deleted and the adapter reports a concurrency error.
        this.ObjectStoreDeleteCommand.Connection = this.ObjectStoreSqlConnection;
        this.ObjectStoreDeleteCommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_ObjectID", System.Data.SqlDbType.Decimal, 9, System.Data.ParameterDirection.Input, false, ((System.Byte)(18)), ((System.Byte)(0)), "ObjectID", System.Data.DataRowVersion.Original, null));
        this.ObjectStoreDeleteCommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_CreationDate", System.Data.SqlDbType.DateTime, 8, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "CreationDate", System.Data.DataRowVersion.Original, null));
        this.ObjectStoreDeleteCommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_CreatorID", System.Data.SqlDbType.Decimal, 9, System.Data.ParameterDirection.Input, false, ((System.Byte)(18)), ((System.Byte)(0)), "CreatorID", System.Data.DataRowVersion.Original, null));
        this.ObjectStoreDeleteCommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_Key", System.Data.SqlDbType.Variant, 8016, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "Key", System.Data.DataRowVersion.Original, null));
        this.ObjectStoreDeleteCommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_LeaseExpires", System.Data.SqlDbType.DateTime, 8, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "LeaseExpires", System.Data.DataRowVersion.Original, null));
        this.ObjectStoreDeleteCommand.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_Type", System.Data.SqlDbType.NVarChar, 250, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "Type", System.Data.DataRowVersion.Original, null));
        // 
        // ObjectStoreDataAdapter
        // 
        this.ObjectStoreDataAdapter.DeleteCommand = this.ObjectStoreDeleteCommand;
        this.ObjectStoreDataAdapter.InsertCommand = this.ObjectStoreInsertCommand;
        this.ObjectStoreDataAdapter.SelectCommand = this.ObjectStoreSelectCommand;
        // Fill with no table name uses the source name "Table"; this mapping sends those rows into
        // the Objects table of the DataSet instead.
        this.ObjectStoreDataAdapter.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
                                                                                                      new System.Data.Common.DataTableMapping("Table", "Objects", new System.Data.Common.DataColumnMapping[] {
                                                                                                                                                                                              new System.Data.Common.DataColumnMapping("ObjectID", "ObjectID"),
                                                                                                                                                                                              new System.Data.Common.DataColumnMapping("CreationDate", "CreationDate"),
                                                                                                                                                                                              new System.Data.Common.DataColumnMapping("LeaseExpires", "LeaseExpires"),
                                                                                                                                                                                              new System.Data.Common.DataColumnMapping("CreatorID", "CreatorID"),
                                                                                                                                                                                              new System.Data.Common.DataColumnMapping("Type", "Type"),
                                                                                                                                                                                              new System.Data.Common.DataColumnMapping("Key", "Key"),
                                                                                                                                                                                              new System.Data.Common.DataColumnMapping("XMLData", "XMLData"),
                                                                                                                                                                                              new System.Data.Common.DataColumnMapping("Data", "Data")})});
        // The constructor then calls Query(null), which binds to the Type overload and fills with
        // rows whose Type is empty; that replaces the SelectCommand set above.
        this.ObjectStoreDataAdapter.UpdateCommand = this.ObjectStoreUpdateCommand;
        // 
        //
        // initial test data query, to priminit stuff
        //
        this.Query(null);
      }
      
      /// <summary>
      /// Builds SELECT * for any table, appending " WHERE " plus the clause text as given; an empty
      /// clause selects the whole table. Callers supply parameters through the returned adapter's
      /// SelectCommand.
      /// </summary>
      protected SqlDataAdapter AdapterFromTable(string tablename, string whereclause) {
        string whereString = string.Empty;
        if (whereclause != string.Empty)
          whereString = " WHERE " + whereclause;
        SqlCommand scom = new SqlCommand("SELECT * FROM "+tablename+whereString,this.ObjectStoreSqlConnection);
        SqlDataAdapter sda = new SqlDataAdapter(scom);
        return sda;
      }
      /// <summary>
      /// Fills into a DataSet table named after the source table, creating it if absent.
      /// </summary>
      protected void FillFromTable(string tablename, string whereclause) {
        AdapterFromTable(tablename,whereclause).Fill(mDataStore,tablename);
      }
      protected void FillFromTable(string tablename) {
        AdapterFromTable(tablename,string.Empty).Fill(mDataStore,tablename);
      }
      /// <summary>
      /// Sends every Added, Modified and Deleted row of the DataSet through the insert, update and
      /// delete commands built in InitSqlClient.
      /// </summary>
      public virtual void UpdateDataSource() {
        try {
          ObjectStoreDataAdapter.Update(ObjectDataStore);
        } catch(System.Data.SqlClient.SqlException ) {
          throw;
        }
      }
      /// <summary>
      /// Recreates one object per loaded row: the stored assembly-qualified name is resolved with
      /// Type.GetType and the XMLData text deserialized with an XmlSerializer for that type.
      /// Results follow the row order of the Objects table.
      /// </summary>
      private object[] GetCurrentObjects() {
        object[] result = new object[ObjectDataStore.Objects.Count];
        int index = 0;
        foreach (IO.Data.ObjectDataStore.ObjectsRow row in ObjectDataStore.Objects) {
          System.Type rowType = System.Type.GetType(row.Type);
          XmlSerializer serializer = new XmlSerializer(rowType);
          StringReader reader = new StringReader(row.XMLData);
          result[index++] = serializer.Deserialize(reader);
        }
        return result;
      }
      /// <summary>
      /// A null type searches for an empty Type string; otherwise the assembly-qualified name must
      /// match exactly as Store wrote it.
      /// </summary>
      public virtual object[] Query(System.Type type) {
        string searchString = String.Empty;
        if (type!=null)
          searchString = type.AssemblyQualifiedName;
        SqlCommand selectCommand = new SqlCommand("SELECT * FROM Objects WHERE ([Type]=@Type)", ObjectStoreSqlConnection);
        selectCommand.Parameters.Add("@Type", searchString);
        ObjectStoreDataAdapter.SelectCommand = selectCommand;
        FillDataSource(); 
        return GetCurrentObjects();
      }
      /// <summary>
      /// Returns the first deserialized match or null when none is found; a System.Type argument
      /// binds to the overload above instead.
      /// </summary>
      public virtual object Query(object key) {
        SqlCommand selectCommand = new SqlCommand("SELECT * FROM Objects WHERE ([key]=@key)", ObjectStoreSqlConnection);
        selectCommand.Parameters.Add("@key", key);
        ObjectStoreDataAdapter.SelectCommand = selectCommand;
        FillDataSource(); 
        object [] res = GetCurrentObjects();
        if (res.Length>0) return res[0];
        return null;
      }
      /// <summary>
      /// The type must be non-null, as its AssemblyQualifiedName is read; every row matching both
      /// key and type is returned.
      /// </summary>
      public virtual object [] Query(System.Type type, object key) {
        ObjectStoreDataAdapter.SelectCommand = new SqlCommand("SELECT * FROM Objects WHERE ([key]=@key) AND (type=@type)", ObjectStoreSqlConnection);
        ObjectStoreDataAdapter.SelectCommand.Parameters.Add("@key", key);
        ObjectStoreDataAdapter.SelectCommand.Parameters.Add("@type", type.AssemblyQualifiedName);
        FillDataSource(); 
        return GetCurrentObjects();
      }
      /// <summary>
      /// Uses the object's runtime type as the stored type.
      /// </summary>
      public virtual void Store(object key, object data) {
        if (data == null) return; // silently return
        Store(data.GetType(), key, data);
      }
      /// <summary>
      /// Stores under a null key.
      /// </summary>
      public virtual void Store(System.Type type, object data) {
        Store(type,null, data);
      }
        
      /// <summary>
      /// Returns the first column of the first row with this type and key, which Store treats as
      /// the ObjectID, or null when no row matches. A connection already open is left open; a
      /// closed one is opened and closed again in the finally block.
      /// </summary>
      public object FindByTypeAndKey(System.Type type, object key) {
        findByTypeAndKeySelectCommand.Connection = ObjectStoreSqlConnection;
        findByTypeAndKeySelectCommand.Parameters.Clear();
        if (key == null) key = System.DBNull.Value;
        findByTypeAndKeySelectCommand.Parameters.Add("@Key_param", key);
        findByTypeAndKeySelectCommand.Parameters.Add("@Type", type.AssemblyQualifiedName);
        if (ObjectStoreSqlConnection.State == System.Data.ConnectionState.Open) {
        
          return findByTypeAndKeySelectCommand.ExecuteScalar();
        } else {
          try {
            ObjectStoreSqlConnection.Open();
            
            return findByTypeAndKeySelectCommand.ExecuteScalar();
          } catch ( Exception ) {
            throw;
          } finally {
            ObjectStoreSqlConnection.Close();
          }
        }
        return null;
      }
      /// <summary>
      /// Order matters: the object is serialized, an existing row is looked up in the database,
      /// then a DataSet row is added or edited. For example, storing a value under key 5 twice with
      /// the same type adds a row the first time and updates the XMLData of that row the second
      /// time.
      /// </summary>
      public virtual void Store (System.Type type, object key, object data){
        if(!type.IsInstanceOfType(data)) 
          throw new InvalidCastException(String.Format("Cannot coerce object {0} of type {1} to type {2} for object storage", data.ToString(),data.GetType(),type.Name));

        string tmpXmlData="";
        byte[] tmpData = new byte[]{};
        StringWriter sw = new StringWriter ();
        XmlSerializer xSer=new System.Xml.Serialization.XmlSerializer(type);
        xSer.Serialize((TextWriter)sw,data); 
        tmpXmlData=sw.ToString(); 
        object oid = FindByTypeAndKey(type,key);
        if (oid == null) {
          // New rows get the current local time, a lease that never expires (the latest SQL
          // datetime), creator 0 and an empty binary payload.
          ObjectDataStore.Objects.AddObjectsRow(System.DateTime.Now,System.Data.SqlTypes.SqlDateTime.MaxValue.Value,0,type.AssemblyQualifiedName,key,tmpXmlData,tmpData);
        } else {
          // FindByObjectID looks only in the in-memory DataSet, so a row that a later query cleared
          // is loaded again first, without clearing the rows of the DataSet.
          IO.Data.ObjectDataStore.ObjectsRow row = ObjectDataStore.Objects.FindByObjectID((decimal)oid);
          // Fill into a DataTable merges by primary key and does not clear, so other loaded rows
          // and their pending changes stay in place.
          if (row == null) {
            SqlDataAdapter rowAdapter = AdapterFromTable("Objects", "(ObjectID=@ObjectID)");
            rowAdapter.SelectCommand.Parameters.Add("@ObjectID", oid);
            rowAdapter.Fill(ObjectDataStore.Objects);
            row = ObjectDataStore.Objects.FindByObjectID((decimal)oid);
          }
          // An update replaces both columns; Data is set to an empty array just as for new rows.
          row.XMLData=tmpXmlData; row.Data=tmpData;
        }
        // In batch mode the change waits in the DataSet until Store(object[]) calls
        // UpdateDataSource.
        if (!batchUpdate) 
          UpdateDataSource();
      }
      public virtual void Store(object data) {
        if(data==null) return; // silently return
        System.Type type = data.GetType();
        Store(type,data);
      }
      public virtual void Store(object[] dataArray) {
        // The lock guards only the flag; the stores themselves run outside it.
        lock(this){
          batchUpdate=true;
        }
        try {
          foreach (object item in dataArray) 
            Store(item);
        } finally {
          lock(this) {
            batchUpdate = false;
          }
        }
        // All rows changed in the batch go to the database in one adapter Update. If an item
        // throws, the flag is still cleared, so later single Stores save again.
        UpdateDataSource();
      }
      /// <summary>
      /// The connection string is the operation's input; the returned object is converted to bool.
      /// </summary>
      public static bool TestDataBaseConnectivity(string connectionString) {
        int retries = InitialDBConnectRetries;
        TimeSpan retryDelay = InitialDBConnectRetryDelay;
        object result = Util.BoundedResilientOperation.Execute(retries,retryDelay,connectionString,new Util.AtomicOperation(ResilientTestDataBaseConnectivity));
        return Convert.ToBoolean(result);
      }
      /// <summary>
      /// Opens and closes a connection; an open failure propagates after the finally closes the
      /// connection, and on success output and the return value are both true.
      /// </summary>
      public static bool ResilientTestDataBaseConnectivity(object input,ref object output) {
        string connectionString = input as string;
        if (connectionString == null) throw new ArgumentNullException("connectionString","Cannot be Null.");
        SqlConnection SqlConn = new SqlConnection(connectionString);

        try {
          SqlConn.Open();
        } catch(SqlException ) {
          throw;
        } finally{
          SqlConn.Close();
        }
        output = true;
        return true;
      }
    }

  }
