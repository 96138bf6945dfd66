/*
 * Tests library-set migration from the AZ191 tree into the AZ380 tree of the shared Installation
 * fixture. The constructor rewrites the old LibrarySets.lst, Lib1.cfg and one file per configured
 * folder, then empties the current WorkspaceLibraries, so every test starts with nothing migrated.
 * Tests cover reading the list, migrating a whole set with its report, appending to an existing
 * list, the per-file create, keep or overwrite rule, datasheets, refused inputs, and registry
 * lookups.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BELRAVEL.Migration.Service.Entities;
using BELRAVEL.Migration.Service.Utilities;
using BELRAVEL.Shared.Utilities;
using Xunit;

namespace BELRAVEL.Migration.Service.Tests
{
  /// <summary>
  /// Joins the Installation collection so all these classes share one fixture and registry store,
  /// which Mono reads only once per process.
  /// </summary>
  [Collection("Installation")]
  public class LibrarySetTests
  {
    /// <summary>
    /// One file for each folder or file named in Lib1.cfg, plus a subfolder and a top-level list
    /// file; each file's content is its own relative path, so any copy can be checked by content.
    /// </summary>
    private static readonly string[] Files = { "Packages/a.pkg", "Packages/Sub/b.pkg", "Symbols/s.sym", "Templates/t.tpl",
      "KBScripts/k.kbs", "ManagedKBs/m.kbs", "DataModel/model.cls", "Datasheets/d.xls", "Additional/enum.xml",
      "Additional/text.xml", "Additional/tabs.xml", "Scarce/x.dat", "Tabs/v.tab", "Old{1}.lst" };

    private readonly Installation installation;
    /// <summary>
    /// The instance for prefix AZ191 reads the earlier tree as its source.
    /// </summary>
    private readonly MigrationService service = MigrationService.GetInstance("AZ191");

    public LibrarySetTests(Installation installation)
    {
      this.installation = installation;
      // The comment, the blank line, the WORKSPACE line and the LIBRARY line with only three
      // fields are all left out of GetLibraries, which returns only Lib1.
      Installation.Write(installation.Old("WorkspaceLibraries/LibrarySets.lst"), "# library sets\n\n" +
        "LIBRARY \"Lib1\" \"Lib1.cfg\" \"First library\"\nWORKSPACE \"W\" \"W.cfg\" \"x\"\nLIBRARY \"Short\" \"Short.cfg\"\n");
      // Uses backslash paths and a quoted value ("Scarce") that the migration still resolves to
      // folders, as the copy checks show.
      Installation.Write(installation.Old("WorkspaceLibraries/Lib1.cfg"), "# Lib1\n\nPackages=Packages\nSymbolPath=Symbols\n" +
        "Templates=Templates\nKBScriptDirectory=KBScripts\nManagedKBsDirectory=ManagedKBs\nClassStore=DataModel\\model.cls\n" +
        "Datasheets=Datasheets\nEnumerationMappings=Additional\\enum.xml\nDescriptiveText=Additional\\text.xml\n" +
        "StockpileViewTabs=Additional\\tabs.xml\nScarce=\"Scarce\"\nTabs=Tabs\n");
      foreach (var file in Files)
      {
        Installation.Write(installation.Old("WorkspaceLibraries/" + file), file);
      }
      // Recreated empty, so copies from an earlier test cannot turn a Create into a Same Version.
      Directory.Delete(installation.Current("WorkspaceLibraries"), true);
      Directory.CreateDirectory(installation.Current("WorkspaceLibraries"));
    }

    [Fact]
    public void GetLibraries_ReadsOnlyTheLibraryLines()
    {
      var library = Assert.Single(service.GetLibraries());
      // BasePath keeps the trailing backslash of the registry's libraries folder.
      Assert.Equal(new[] { "Lib1", "Lib1.cfg", "First library", installation.Old("WorkspaceLibraries\\") },
        new[] { library.Name, library.ConfigFilePath, library.Description, library.BasePath });
    }

    [Fact]
    public void Migrate_CopiesTheFoldersOfEveryStep_TheLibraryConfigAndTheList()
    {
      var reported = new List<ReportEntity>();
      // The callback receives every entry as it is made; Single requires one report for the one
      // library.
      var report = service.Migrate(service.GetLibraries(), reported.Add).Single();

      foreach (var file in Files.Concat(new[] { "Lib1.cfg", "LibrarySets.lst" }))
      {
        Assert.Equal(File.ReadAllText(installation.Old("WorkspaceLibraries/" + file)),
          File.ReadAllText(installation.Current("WorkspaceLibraries/" + file)));
        Assert.Contains(reported, r => r.Result == "Success" && r.ItemName.EndsWith(file));
      }
      // The entries passed to the callback equal the report's items, in the same order.
      Assert.Equal(reported, report.ReportItems);
    }

    [Fact]
    public void Migrate_AppendsTheLibraryToAnExistingListOnce()
    {
      // The existing list has no final newline; the expected text shows a newline added before
      // Lib1's line, and the second Migrate adds nothing more.
      var list = Installation.Write(installation.Current("WorkspaceLibraries/LibrarySets.lst"), "LIBRARY \"Lib10\" \"Lib10.cfg\" \"\"");
      service.Migrate(service.GetLibraries(), r => { });
      service.Migrate(service.GetLibraries(), r => { });
      Assert.Equal("LIBRARY \"Lib10\" \"Lib10.cfg\" \"\"\nLIBRARY \"Lib1\" \"Lib1.cfg\" \"First library\"", File.ReadAllText(list));
    }

    [Fact]
    public void StartMigration_CreatesKeepsOrOverwritesByContent()
    {
      var source = Installation.NewFolder();
      var target = Installation.NewFolder();
      Installation.Write(source + "/new.txt", "new");
      File.Copy(Installation.Write(source + "/same.txt", "same"), target + "/same.txt");
      Installation.Write(source + "/changed.txt", "source");
      Installation.Write(target + "/changed.txt", "edited target");
      Installation.Write(source + "/empty.txt", "");
      // The target's empty file gets an older write time and is still reported as the same, so
      // files are compared by content, not by time.
      File.SetLastWriteTimeUtc(Installation.Write(target + "/empty.txt", ""), new DateTime(2020, 1, 1));

      var report = LibraryMigration.StartMigration(source, target).ToList();

      Assert.Contains(report, r => r.Type == "Create" && r.ItemName.EndsWith("/new.txt"));
      Assert.Contains(report, r => r.Type == "Same Version" && r.ItemName.Contains("/same.txt is the same"));
      Assert.Contains(report, r => r.Type == "Same Version" && r.ItemName.Contains("/empty.txt is the same"));
      Assert.Contains(report, r => r.Type == "Overwrite" && r.Result == "Success" && r.ItemName.EndsWith("/changed.txt"));
      Assert.Equal("source", File.ReadAllText(target + "/changed.txt"));
      // The overwritten target's previous content is kept beside it under the name with _New
      // added.
      Assert.Equal("edited target", File.ReadAllText(target + "/changed_New.txt"));
      // ToList runs the whole enumeration inside the lambda, where the missing source folder
      // raises DirectoryNotFoundException.
      Assert.Throws<DirectoryNotFoundException>(() => LibraryMigration.StartMigration(source + "/missing", target).ToList());
    }

    [Fact]
    public void Datasheets_CompareAnXlsSourceWithTheXlsmTarget()
    {
      var library = service.GetLibraries().Single();
      // The current .xlsm holds the same text as the old .xls, so the step reports Same Version
      // and creates no .xls copy.
      Installation.Write(installation.Current("WorkspaceLibraries/Datasheets/d.xlsm"), "Datasheets/d.xls");
      var report = new Report("Datasheets", library);

      new DatasheetsMigration().Do(library, report);

      Assert.Equal("Same Version", Assert.Single(report.ReportItems).Type);
      Assert.False(File.Exists(installation.Current("WorkspaceLibraries/Datasheets/d.xls")));
      Installation.Write(installation.Old("WorkspaceLibraries/Sheets.cfg"), "Datasheets=Missing");
      // ConfigFilePath is read relative to BasePath; its Datasheets folder does not exist, which
      // makes Do throw.
      var missing = new LibrarySet { ConfigFilePath = "Sheets.cfg", BasePath = library.BasePath };
      Assert.Throws<DirectoryNotFoundException>(() => new DatasheetsMigration().Do(missing, report));
    }

    [Fact]
    public void Migrate_RefusesAnUnknownInstallationOrEntityType()
    {
      // Migrate reaches the migrator by reflection, so the error comes wrapped; the bare root has
      // no registered prefix.
      var ex = Assert.Throws<TargetInvocationException>(() => service.Migrate(new LibrarySet { BasePath = installation.Root }, r => { }));
      Assert.Equal("Not Recognized Version.", ex.InnerException.Message);
      // A plain MigrationEntity is neither LibrarySet nor Workspace and fails directly, without
      // wrapping.
      Assert.Throws<NotImplementedException>(() => service.Migrate(new MigrationEntity(), r => { }));
    }

    [Fact]
    public void Environment_LooksUpTheInstalledProducts()
    {
      Assert.Equal(installation.Old("Workspaces\\"), BELRAVELEnvironment.GetSourceWorkspaceFolder("AZ191"));
      Assert.Equal(installation.Old("WorkspaceLibraries\\"), BELRAVELEnvironment.GetSourceLibrariesFolder("AZ191"));
      // A well-formed prefix with no registered product gives an empty string, while the malformed
      // "V191" below throws IndexOutOfRangeException.
      Assert.Equal("", BELRAVELEnvironment.GetSourceWorkspaceFolder("AZ181"));
      Assert.Equal("", BELRAVELEnvironment.GetSourceLibrariesFolder("AZ181"));
      Assert.Equal("AZ191", BELRAVELEnvironment.GetEntityPrefix(installation.Old("WorkspaceLibraries\\")));
      // A path outside every registered tree has no prefix.
      Assert.Null(BELRAVELEnvironment.GetEntityPrefix(installation.Root));

      // Both values come from the values.xml the fixture writes for AZ380X64; nothing gives the
      // earlier product a version, so LastVersion stays 0.0.0.0.
      Assert.Equal(new Version(38, 0, 1, 2), BELRAVELEnvironment.CurrentVersion);
      Assert.Equal("V38.0", BELRAVELEnvironment.GetABEATProductVersion("AZ380"));
      Assert.Equal(new Version(0, 0, 0, 0), BELRAVELEnvironment.LastVersion);
      Assert.Throws<IndexOutOfRangeException>(() => BELRAVELEnvironment.GetSourceWorkspaceFolder("V191"));
    }
  }
}
