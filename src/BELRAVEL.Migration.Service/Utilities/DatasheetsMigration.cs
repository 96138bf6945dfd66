/*
 * Copies the Datasheets folder tree from the source version's libraries folder to the current
 * product's, using its own rule for each file. Files are walked recursively, and each file yields
 * one ReportEntity. A target named .xls is checked under its .xlsm name. Per file, the step
 * decides whether to create, overwrite or leave the target, using the comparison helpers of
 * LibraryMigration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BELRAVEL.Migration.Service.Entities;
using BELRAVEL.Migration.Service.Steps;
using BELRAVEL.Shared.Utilities;

namespace BELRAVEL.Migration.Service.Utilities
{
    public class DatasheetsMigration : IStep
    {
        public void Do(MigrationEntity entity, Report report)
        {
            var datasheetsKey = "Datasheets";
            var datasheets = "";
            if (!entity.Configurations.TryGetValue(datasheetsKey, out datasheets))
            {
                return;
            }
            var ver = BELRAVELEnvironment.GetEntityPrefix(entity.BasePath);
            var sourcefolder = Path.Combine(BELRAVELEnvironment.GetSourceLibrariesFolder(ver), datasheets);
            var targetfolder = Path.Combine(BELRAVELEnvironment.CurrentProductLibrariesFolder, datasheets);

            foreach (var r in StartDatasheetsMigration(sourcefolder, targetfolder))
            {
                report.Append(r);
            }

        }

        private IEnumerable<ReportEntity> StartDatasheetsMigration(string sourcefolder, string targetfolder)
        {
            // Because this is an iterator, the check and the throw happen when Do starts
            // enumerating, not at the call itself.
            if (!Directory.Exists(sourcefolder))
            {
                throw new DirectoryNotFoundException($"Source directory does not exist or could not be found: {sourcefolder}");
            }


            if (!Directory.Exists(targetfolder))
            {
                Directory.CreateDirectory(targetfolder);
            }

            // Files in a folder are handled before its subfolders, so the walk is depth-first.
            foreach (var originalFile in Directory.GetFiles(sourcefolder))
            {               
                // The target path is formed by swapping the source root for the target root, e.g.
                // C:\Old\DS\a.xls becomes C:\New\DS\a.xls.
                var targetFile = originalFile.Replace(sourcefolder, targetfolder);
                yield return this.ExecuteMigrating(originalFile, targetFile);
            }

            var directories = Directory.GetDirectories(sourcefolder);

            foreach (var subDir in directories)
            {
                // Recursing with the mapped subfolder keeps nested folders at the same relative
                // place under the target.
                foreach (var r in StartDatasheetsMigration(subDir, subDir.Replace(sourcefolder, targetfolder)))
                {
                    yield return r;
                }
            }
        }

        private ReportEntity ExecuteMigrating(string originalFile, string targetFile)
        {
            var isNeedMigrate = false;
            var isForceOverwrite = false;
            var result = "";
            var migrationType = MigrationType.SameVersion;
            var realTargetFile = "";

            // The extension test is ordinal and case-sensitive, so .XLS is not mapped to .xlsm.
            // Sheet.xls is checked as Sheet.xlsm.
            if (Path.GetExtension(targetFile) == ".xls")
            {
                realTargetFile = Path.ChangeExtension(targetFile, ".xlsm");
            }
            else
            {
                realTargetFile = targetFile;
            }

            var logFile = realTargetFile;
            // Missing target: Create and copy. Target differs and the source is reported modified:
            // Overwrite with force. Target differs otherwise: NewVersion, no copy. Target
            // identical: SameVersion, no copy.
            if (!File.Exists(realTargetFile))
            {
                isNeedMigrate = true;
                migrationType = MigrationType.Create;
                // When a copy happens, ItemName holds an indented From/To text on new lines;
                // otherwise it holds a one-line message.
                logFile = Environment.NewLine + $"\tFrom {originalFile}"  + Environment.NewLine + $"\tTo {targetFile}";

            }
            else if (!LibraryMigration.IsFileSame(originalFile, realTargetFile))
            {
                if (LibraryMigration.IsFileModified(originalFile))
                {
                    migrationType = MigrationType.Overwrite;
                    isNeedMigrate = true;
                    isForceOverwrite = true;

                    logFile = Environment.NewLine + $"\tFrom {originalFile}" + Environment.NewLine + $"\tTo {targetFile}";

                    
                }
                else
                {
                    migrationType = MigrationType.NewVersion;
                    logFile = $"{realTargetFile} is a newer version, no action was taken.";
                }
            }
            else
            {
                logFile = $"{realTargetFile} is the same as the previous version, no action was taken.";
            }

            if (isNeedMigrate)
            {
                // result stays empty when nothing is copied.
                result = LibraryMigration.BackUpAndCopyFile(originalFile, targetFile, isForceOverwrite);
            }

            return new ReportEntity()
            {
                Type = LibraryMigration.GetDescription(migrationType),
                ItemName = logFile,
                Result = result
            };
        }
    }
}
