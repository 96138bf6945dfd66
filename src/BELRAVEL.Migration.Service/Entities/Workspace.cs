/*
 * Extends the file-backed migration entity with database connection details and builds a
 * connection string from them. DatabaseConnectionType chooses between an OLE DB and an ODBC string
 * through IsOleDB and IsODBC, and DatabaseType chooses the OLE DB provider. Libraries reads the
 * LibrarySet key from the parsed configuration file. GetMigratedWorkspce looks up the workspace
 * with the same Name in the migration service for the current product prefix.
 */
using BELRAVEL.Migration.Service.Utilities;
using BELRAVEL.Shared.Utilities;
using System;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

namespace BELRAVEL.Migration.Service.Entities
{
  public class Workspace : MigrationEntity
  {
    private const string LibrarySet = "LibrarySet";
    private const string OracleOleDBProvider = "OraOLEDB.Oracle";
    private const string SqlOleDBProvider = "SQLOLEDB.1";
    private const string InitialCatalog = "Initial Catalog";
    private const string OleDBUserID = "User ID";
    private const string OleDBPassword = "Password";
    private const string ODBCUID = "Uid";
    private const string ODBCPWD = "Pwd";

    /// <summary>
    /// These are compared case-insensitively with DatabaseConnectionType, so "[OLEDB]" also selects
    /// OLE DB.
    /// </summary>
    public const String OLEDB = "[oledb]";
    public const String ODBC = "[odbc]";

    public string Status { get; set; }
    public string Prefix { 
      get 
      {
        return BELRAVELEnvironment.GetEntityPrefix(BasePath);
      }
   }
    public String DatabaseConnectionType { get; set; }
    public String DatabaseType { get; set; }

    private String oldConnectionString;

    public String OldConnectionString {
      get { return oldConnectionString;  }
      set { oldConnectionString = value;   }
    }

    public String ConnectionString
    {
      get
      {
        if (this.IsOleDB)
        {
          var builder = new OleDbConnectionStringBuilder();
          // LocalDB and Access get no string at all. Any other unlisted type falls through with no
          // provider, only a data source and credentials.
          if (DatabaseType == DatabaseTypes.LocalDB || DatabaseType == DatabaseTypes.Access)
          {
            return String.Empty;
          }
          else if (DatabaseType == DatabaseTypes.SqlServer)
          {
            builder.Provider = SqlOleDBProvider;
            builder.Add(InitialCatalog, DatabaseName);
          }
          else if (DatabaseType == DatabaseTypes.Oracle)
          {
            builder.Provider = OracleOleDBProvider;
          }

          builder.DataSource = DataSource;
          builder.Add(OleDBUserID, UserName);
          builder.Add(OleDBPassword, Password);

          return builder.ConnectionString;
        }

        else if (this.IsODBC)
        {
          // DataSource is parsed as an existing ODBC connection string, and the credentials are
          // added to it.
          var builder = new OdbcConnectionStringBuilder(DataSource);
          builder.Add(ODBCUID, UserName);
          builder.Add(ODBCPWD, Password);

          return builder.ConnectionString;
        }
        else
        {
          return String.Empty;
        }
      }
    }

    public Boolean IsOleDB
    {
      get { return OLEDB.Equals(DatabaseConnectionType, StringComparison.OrdinalIgnoreCase); }
    }

    public Boolean IsODBC
    {
      get { return ODBC.Equals(DatabaseConnectionType, StringComparison.OrdinalIgnoreCase); }
    }

    public String HostName { get; set; }
    public String DataSource { get; set; }
    public String UserName { get; set; }
    public String Password { get; set; }
    public String DatabaseName { get; set; }

    public String Libraries
    {
      get
      {
        // Each access to Configurations reads and parses the file again, so this getter reads it
        // up to three times.
        if (base.Configurations != null && base.Configurations.ContainsKey(LibrarySet))
        {
          return base.Configurations[LibrarySet];
        }
        else
        {
          return null;
        }
      }
    }


    /// <summary>
    /// Get the migrated new workspace.
    /// </summary>
    public Workspace GetMigratedWorkspce()
    {
      // Returns null when no workspace with this Name exists. The lookup uses the current product
      // prefix, not this workspace's Prefix.
      return MigrationService.GetInstance(BELRAVELEnvironment.CurrentATProductPreFix).GetWorkspaces()
        .Where(w => w.Name == this.Name).FirstOrDefault();
    }
    
  }
}
