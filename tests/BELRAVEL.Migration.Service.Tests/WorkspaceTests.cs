/*
 * Tests workspace listing, data migration between SQLite databases over ODBC, and the parts of
 * WorkspaceMigrate that run without the COM objects. The constructor writes an old Workspaces.lst
 * with three workspaces and a LIBRARY line, Alpha's config with a UTF-16 UDL pointing at old.db,
 * Beta's OLE DB UDL and an Alpha2 folder, and fills every table of old.db with two rows. Data
 * tests fill the new database with one stale row per table, so replacement can be checked. Migrate
 * and RenameFolder are driven only up to where a COM object would be reached, and a fake workspace
 * is put in place for RenameFolder.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using AZClientTools;
using BELRAVEL.Migration.Service.DataAcess;
using BELRAVEL.Migration.Service.Entities;
using BELRAVEL.Migration.Service.Migrate;
using Xunit;

namespace BELRAVEL.Migration.Service.Tests
{
  [Collection("Installation")]
  public class WorkspaceTests
  {
    /// <summary>
    /// The eight tables the data migration must copy; the last one alone is checked in the fallback
    /// test, and the rollback test leaves it out.
    /// </summary>
    private static readonly string[] Tables = { "tblZAudit130", "tblZAttributeChanges130", "tblZAttributes130",
      "tblZDatumBlob170", "tblZDatumOverflow130", "tblZTransactions130", "DisplayNameToOid", "OidToClassNames" };

    private readonly Installation installation;
    private readonly MigrationService service = MigrationService.GetInstance("AZ191");
    private readonly string oldDatabase;
    private readonly string newDatabase;

    public WorkspaceTests(Installation installation)
    {
      this.installation = installation;
      oldDatabase = installation.Old("old.db");
      newDatabase = installation.Current("new.db");
      Installation.Write(installation.Old("Workspaces/Workspaces.lst"), "# workspaces\n" +
        "WORKSPACE \"Alpha\" \"First workspace\" \"Active\"\nLIBRARY \"Lib1\" \"Lib1.cfg\" \"\"\nWORKSPACE \"Beta\" \"Second\" \"Inactive\"\n" +
        "WORKSPACE \"Alpha2\" \"Third\" \"Active\"\n");
      Installation.Write(installation.Old("Workspaces/Alpha/Workspace.cfg"), "# Alpha\nLibrarySet=Lib1\n\nOwner=\"Plant A\"\n");
      // Written as UTF-16 with CRLF endings and a comment line, and only the line after the
      // comment is expected as the connection string.
      File.WriteAllText(installation.Old("Workspaces/Alpha/Workspace.udl"),
        $"[odbc]\r\n; Everything after this line is a connection string\r\nDriver=SQLite3;Database={oldDatabase}\r\n", Encoding.Unicode);
      Installation.Write(installation.Old("Workspaces/Alpha/privileges.xml"), "<privileges />");
      // Beta names its own UDL file through DataSourceUDL.
      Installation.Write(installation.Old("Workspaces/Beta/Workspace.cfg"), "DataSourceUDL=Other.udl\n");
      Installation.Write(installation.Old("Workspaces/Beta/Other.udl"), "[oledb]\n; comment\nProvider=SQLOLEDB.1;Data Source=db\n");
      Database(oldDatabase, "(1, 'a'), (2, 'b')", Tables);
      // a newer folder of another workspace whose name starts with "Alpha"
      Installation.Write(installation.Old("Workspaces/Alpha2/Workspace.cfg"), "LibrarySet=Lib2\n");
      // Alpha2's name starts with "Alpha"; the listing test still expects Alpha to resolve to its
      // own folder and database.
      Installation.Write(installation.Old("Workspaces/Alpha2/Workspace.udl"), "[odbc]\nDriver=SQLite3;Database=alpha2.db\n");
    }

    private static void Database(string file, string rows, IEnumerable<string> tables)
    {
      // Starts each database from a new file; every table gets the same Id and Name columns and
      // the same rows.
      File.Delete(file);
      using (var connection = new OdbcConnection("Driver=SQLite3;Database=" + file))
      {
        connection.Open();
        foreach (var table in tables)
        {
          new OdbcCommand($"CREATE TABLE {table} (Id INTEGER PRIMARY KEY, Name TEXT)", connection).ExecuteNonQuery();
          new OdbcCommand($"INSERT INTO {table} VALUES {rows}", connection).ExecuteNonQuery();
        }
      }
    }

    private static string Rows(string file, string table)
    {
      using (var connection = new OdbcConnection("Driver=SQLite3;Database=" + file))
      {
        connection.Open();
        var reader = new OdbcCommand($"SELECT Id, Name FROM {table} ORDER BY Id", connection).ExecuteReader();
        var rows = new List<string>();
        while (reader.Read())
        {
          rows.Add(reader.GetValue(0) + " " + reader.GetValue(1));
        }
        // Rows come back ordered by Id as "Id Name" pairs joined by ";", for example "1 a;2 b".
        return string.Join(";", rows);
      }
    }

    private Workspace Alpha(string newDatabase)
    {
      // First is Alpha, the first WORKSPACE line of the list.
      var alpha = service.GetWorkspaces().First();
      // Passing null clears the connection string and credentials, which makes the data migration
      // fall back to the migrated workspace's UDL.
      alpha.DataSource = newDatabase == null ? null : "Driver=SQLite3;Database=" + newDatabase;
      alpha.UserName = newDatabase == null ? null : "user";
      alpha.Password = newDatabase == null ? null : "secret";
      return alpha;
    }

    [Fact]
    public void GetWorkspaces_ReadsTheListTheSettingsAndTheUdl()
    {
      var list = service.GetWorkspaces().ToList();

      Assert.Equal(new[] { "Alpha First workspace Active", "Beta Second Inactive", "Alpha2 Third Active" }, list.Select(w => $"{w.Name} {w.Description} {w.Status}"));
      Assert.Equal(installation.Old("Workspaces/Alpha/Workspace.cfg"), Path.GetFullPath(list[0].ConfigFilePath));
      Assert.Equal("Lib1", list[0].Libraries);
      Assert.Equal("Plant A", list[0].Configurations["Owner"]);
      // Only LibrarySet and Owner are counted: the comment and blank line are skipped and the
      // quotes around "Plant A" are removed.
      Assert.Equal(2, list[0].Configurations.Count);
      Assert.True(list[0].IsODBC);
      Assert.Equal("Driver=SQLite3;Database=" + oldDatabase, list[0].OldConnectionString);
      // The UDL's first line is kept as the connection type; the comment after it is skipped.
      Assert.Equal("[oledb]", list[1].DatabaseConnectionType);
      Assert.Equal("Provider=SQLOLEDB.1;Data Source=db", list[1].OldConnectionString);
    }

    [Fact]
    public void DataMigration_ReplacesTheNewTablesWithTheOldRows()
    {
      // Each new table starts with row 9, which must be gone afterwards, leaving just the two old
      // rows.
      Database(newDatabase, "(9, 'stale')", Tables);
      var alpha = Alpha(newDatabase);
      var report = new Report("Data", alpha);

      new BELRAVELDataMigration().Do(alpha, report);

      var items = report.ReportItems.Select(r => r.Result + " " + r.ItemName).ToList();
      // Item texts are matched exactly, dots included.
      Assert.Contains("Start Begin transaction......", items);
      foreach (var table in Tables)
      {
        Assert.Equal("1 a;2 b", Rows(newDatabase, table));
        Assert.Contains("Success Migrating data table: " + table, items);
      }
      Assert.Contains("Success Committed transaction.", items);
    }

    [Fact]
    public void DataMigration_WithoutAConnectionString_ReadsTheMigratedWorkspacesUdl()
    {
      var database = installation.Current("fallback.db");
      Database(database, "(9, 'stale')", Tables);
      // The current tree gets its own list, config and UDL, pointing at fallback.db, where the
      // rows must arrive.
      Installation.Write(installation.Current("Workspaces/Workspaces.lst"), "WORKSPACE \"Alpha\" \"First workspace\" \"Active\"\n");
      Installation.Write(installation.Current("Workspaces/Alpha/Workspace.cfg"), "LibrarySet=Lib1\n");
      Installation.Write(installation.Current("Workspaces/Alpha/Workspace.udl"), $"[odbc]\nDriver=SQLite3;Database={database}\n");

      // A report with a null entity is accepted.
      new BELRAVELDataMigration().Do(Alpha(null), new Report("Data", null));

      Assert.Equal("1 a;2 b", Rows(database, Tables[7]));
    }

    [Fact]
    public void DataMigration_RollsBackWhenATableIsMissing_AndTakesOnlyWorkspaces()
    {
      // The new database lacks OidToClassNames, so the copy fails after earlier tables were
      // changed; the first table still holding row 9 shows the rollback.
      Database(newDatabase, "(9, 'stale')", Tables.Take(7));
      var alpha = Alpha(newDatabase);
      var report = new Report("Data", alpha);

      Assert.ThrowsAny<OdbcException>(() => new BELRAVELDataMigration().Do(alpha, report));

      Assert.Equal("9 stale", Rows(newDatabase, Tables[0]));
      Assert.Contains(report.ReportItems, r => r.ItemName == "Rollback transaction!!!");
      Assert.Equal("Failed", report.ReportItems.Last().Result);
      // Any entity other than a Workspace is refused with a plain Exception.
      var ex = Assert.Throws<Exception>(() => new BELRAVELDataMigration().Do(new LibrarySet(), report));
      Assert.Equal("Only workspace require executing data migration.", ex.Message);
    }

    [Fact]
    public void Migrate_ReportsTheStartAndStopsAtTheWorkspaceCreation()
    {
      var reported = new List<ReportEntity>();

      // The step list stops at Creating Workspace, which fails because Mono cannot activate the
      // COM classes.
      Assert.Throws<PlatformNotSupportedException>(() => service.Migrate(service.GetWorkspaces().First(), reported.Add));

      Assert.Equal(new[] { "Migrating Workspace Starting...", "Creating Workspace Start", "Creating Workspace Failed" },
        reported.Select(r => r.Type + " " + r.Result));
      // The first entry's text is a newline, a tab and From with the old folder, then a newline, a
      // tab and To with the current folder.
      Assert.Equal($"{Environment.NewLine}\tFrom {installation.Old("Workspaces\\")}{Environment.NewLine}\tTo {installation.Current("Workspaces\\")}",
        reported[0].ItemName);
      // A bare root has no prefix; the lookup's IndexOutOfRangeException comes wrapped by the
      // reflective call.
      var ex = Assert.Throws<TargetInvocationException>(() => service.Migrate(new Workspace { BasePath = installation.Root }, r => { }));
      Assert.IsType<IndexOutOfRangeException>(ex.InnerException);
      Assert.Equal("Not recognized AT products prefix.", ex.InnerException.Message);
    }

    [Fact]
    public void CopyPrivilege_CopiesPrivilegesIntoTheCurrentWorkspace()
    {
      // Copies Alpha's privileges.xml from the AZ191 tree into the current Alpha folder.
      new WorkspaceMigrate(service.GetWorkspaces().First(), r => { }).CopyPrivilege("AZ191");

      Assert.Equal("<privileges />", File.ReadAllText(installation.Current("Workspaces/Alpha/privileges.xml")));
    }

    [Fact]
    public void RenameFolder_FailsWhenTheDataServiceCallFails()
    {
      var migrate = new WorkspaceMigrate(service.GetWorkspaces().First(), r => { });
      // Sets the private workspace field through reflection, which skips the COM connection.
      typeof(WorkspaceMigrate).GetField("workspace", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(migrate, new FailingWorkspace());

      // The InvalidOperationException from Execute comes out as a plain Exception with the same
      // message.
      var ex = Assert.Throws<Exception>(() => migrate.RenameFolder("z$1$", "Equipment by Type (Inactive)"));
      Assert.Equal("Data service unavailable", ex.Message);
    }

    /// <summary>A connected workspace whose data service calls fail.</summary>
    private class FailingWorkspace : AZWorkspace, AZDataServiceCall
    {
      public string Application { get; set; }
      public string UserName { get; set; }
      public string Password { get; set; }
      public string ServiceName { get; set; }
      public string ServiceMethod { get; set; }
      public string CommandText { get; set; }
      public bool SendEventsToWorkspace { get; set; }
      public string ResponseText => "";
      public void Close() { }
      /// <summary>
      /// The workspace hands out itself as its data service call, so values set on the call land on
      /// this object and every Execute throws.
      /// </summary>
      public AZDataServiceCall NewDataServiceCall() => this;
      public void Execute(bool async) => throw new InvalidOperationException("Data service unavailable");
    }
  }
}
