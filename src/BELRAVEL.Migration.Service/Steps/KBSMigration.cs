/*
 * Copies the knowledge-base script folder and the managed KB folder, named by the
 * KBScriptDirectory and ManagedKBsDirectory configuration values, from the source version's
 * libraries folder to the current product's. Each file result is appended to the report. Both
 * values are used as folder paths as they stand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BELRAVEL.Migration.Service.Entities;
using BELRAVEL.Migration.Service.Utilities;
using BELRAVEL.Shared.Utilities;

namespace BELRAVEL.Migration.Service.Steps
{
    public class KBSMigration : IStep
    {
        public void Do(MigrationEntity entity, Report report)
        {
            var kbsDirs = new List<string>();
            var kbScriptDirectoryKey = "KBScriptDirectory";
            var kbScriptDirectory = "";
            if (entity.Configurations.TryGetValue(kbScriptDirectoryKey, out kbScriptDirectory))
            {
                kbsDirs.Add(kbScriptDirectory);
            }

            var manageKbsKey = "ManagedKBsDirectory";
            var manageKbs = "";
            // The managed folder is skipped when it is exactly equal (ordinal) to the script
            // folder, so a shared folder is copied once.
            if (entity.Configurations.TryGetValue(manageKbsKey, out manageKbs) && !kbsDirs.Contains(manageKbs))
            {
                kbsDirs.Add(manageKbs);
            }

            if (kbsDirs.Count == 0)
            {
                return;
            }

            var sourcefolder = "";
            var targetfolder = "";
            foreach (var dir in kbsDirs)
            {
                // The version prefix depends only on BasePath, so it is the same on every pass of
                // the loop.
                var ver = BELRAVELEnvironment.GetEntityPrefix(entity.BasePath);
                sourcefolder = Path.Combine(BELRAVELEnvironment.GetSourceLibrariesFolder(ver), dir);
                targetfolder = Path.Combine(BELRAVELEnvironment.CurrentProductLibrariesFolder, dir);

                foreach (var r in LibraryMigration.StartMigration(sourcefolder, targetfolder))
                {
                    report.Append(r);
                }
            }
        }
    }

}
