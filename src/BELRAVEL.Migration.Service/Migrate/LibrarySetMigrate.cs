using BELRAVEL.Migration.Service.Entities;
using BELRAVEL.Migration.Service.Utilities;
using BELRAVEL.Shared.Utilities;
using System;
using System.Configuration;
using System.IO;

namespace BELRAVEL.Migration.Service.Migrate
{
  /// <summary>
  /// Migrates one library set. The constructor resolves the source version from the entity's base
  /// path. Do runs the configured base steps and then copies the library's config and .lst files.
  /// </summary>
  internal class LibrarySetMigrate : BaseMigrate
  {
    public LibrarySetMigrate(
      Migration.Service.Entities.MigrationEntity entity, Action<Migration.Service.Entities.ReportEntity> callback)
      : base(entity, callback)
    {
      string version;
      // The comparison is an exact, case-sensitive string match, so BasePath must equal the
      // configured source folder character for character.
      if (String.Equals(entity.BasePath, BELRAVELEnvironment.GetSourceLibrariesFolder("AZ171")))
      {
        version = "AZ171";
      }
      else if (String.Equals(entity.BasePath, BELRAVELEnvironment.GetSourceLibrariesFolder("AZ181")))
      {
        version = "AZ181";
      }
      else if (String.Equals(entity.BasePath, BELRAVELEnvironment.GetSourceLibrariesFolder("AZ191")))
      {
        version = "AZ191";
      }
      else if (String.Equals(entity.BasePath, BELRAVELEnvironment.GetSourceLibrariesFolder("AZ370")))
      {
        version = "AZ370";
      }
      else {
        // A base path matching none of the known source folders stops construction, so no start
        // report is written.
        throw new Exception("Not Recognized Version.");
      }

      // report the start of the library migration 
      ReportEntity startMigration = new ReportEntity()
      {
        Type = "Migrating Library Set",
        ItemName = System.Environment.NewLine + String.Format(@"	From {0}", BELRAVELEnvironment.GetSourceLibrariesFolder(version))
                     + System.Environment.NewLine + String.Format(@"	To {0}", BELRAVELEnvironment.CurrentProductLibrariesFolder),
        Result = "Starting...",
      };
      base.Report.Append(startMigration);
    }

    public override string MigrateName
    {
      get { return "LibrarySet Migrate"; }
    }

    public override string Configuration
    {
      get { return ConfigurationManager.AppSettings.Get("LibrarySetSetps"); }
    }

    public override void Do()
    {
      // The configured base steps run before the config files are copied.
      base.Do();
      // Copying the config files to the library folder
      CopyLibraryConfigFiles();
    }

    /// <summary>
    /// Copies the library's own config file and every .lst file from the prefix's source folder
    /// into the current product folder. A missing target is created, a .lst missing this library
    /// gets an entry appended, and any other existing file is replaced only when IsFileSame and the
    /// source is newer.
    /// </summary>
    public void CopyLibraryConfigFiles()
    {
      // create library folder if not exist
      if (!Directory.Exists(BELRAVELEnvironment.CurrentProductLibrariesFolder))
      {
        Directory.CreateDirectory(BELRAVELEnvironment.CurrentProductLibrariesFolder);
      }

      // identify the prefix of current library
      var prefix = BELRAVELEnvironment.GetEntityPrefix(Entity.BasePath);

      // The library's own config file or any .lst file
      foreach (var srcFile in Directory.GetFiles(BELRAVELEnvironment.GetSourceLibrariesFolder(prefix)))
      {
        // The entity's FullPath must be a full path in the same form Path.GetFullPath returns, or
        // the config file is not picked up.
        if (base.Entity.FullPath == Path.GetFullPath(srcFile) ||
            System.IO.Path.GetExtension(srcFile) == ".lst")
          {
          // target file path of the oringal srcFile
            var tarFile = Path.Combine(BELRAVELEnvironment.CurrentProductLibrariesFolder, Path.GetFileName(srcFile));

          // if the target file path not exist in the current product - File not created in current product
          if (!File.Exists(tarFile))
          {
            File.Copy(srcFile, tarFile, true);
            base.Report.Append(new ReportEntity()
            {
              Type = "Creating New File\t",
              ItemName = System.Environment.NewLine + String.Format(@"	From {0}", srcFile) + System.Environment.NewLine + String.Format(@"	To {0}", tarFile),
              Result = "Success"
            });
          }
          else
          {
            // Normal attributes are set first so that a read-only target can still be appended to
            // or overwritten.
            File.SetAttributes(tarFile, FileAttributes.Normal);

            // A .lst file that already contains the quoted library name falls through to the
            // IsFileSame check, so it may still be overwritten by a newer source.
            bool isUpdated = false;

            // For file extension with .lst, append the library entry if it is not listed yet
              if (Path.GetExtension(tarFile) == ".lst" &&
              !File.ReadAllText(tarFile).Contains("\"" + Entity.Name + "\""))
          {
              // lst library information append to the end of file
              File.AppendAllText(tarFile, "\nLIBRARY \"" + Entity.Name + "\" \"" + Entity.ConfigFilePath + "\" \"" + Entity.Description + "\"");
              // The entry is appended once per run, and later runs find the quoted name and skip
              // it.
              isUpdated = true;
          }
          // isFileSame for other kind of files
          // make sure source file is more recent than target file
          else if (LibraryMigration.IsFileSame(srcFile, tarFile) && 
            LibraryMigration.IsSourceFileMoreRecent(srcFile, tarFile))
          {
            File.Copy(srcFile, tarFile, true);
            isUpdated = true;
          }

          if (isUpdated)
          {
            base.Report.Append(new ReportEntity()
            {
              Type = "Updating Existing File",
              ItemName = System.Environment.NewLine + String.Format(@"	From {0}", srcFile) + System.Environment.NewLine + String.Format(@"	To {0}", tarFile),
              Result = "Success"
            });
          }
          else
          {
            // A file counts as up to date whenever neither the append nor the copy happened.
            base.Report.Append(new ReportEntity()
            {
              Type = "File Up to Date\t",
              ItemName = System.Environment.NewLine + System.Environment.NewLine + tarFile,
              Result = "Up to Date"
            });
          }
          }
        }
      }
    }
  }
}
