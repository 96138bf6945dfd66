/*
 * Copies the library folders that hold an entity's enumeration mapping, descriptive text and
 * stockpile view tab files from the source version's libraries folder to the current product's
 * libraries folder. Each file result is appended to the report. A folder is derived from each
 * configured file path by dropping the file name, and each folder is copied once.
 */
using System.Collections.Generic;
using System.IO;
using BELRAVEL.Migration.Service.Entities;
using BELRAVEL.Migration.Service.Utilities;
using BELRAVEL.Shared.Utilities;

namespace BELRAVEL.Migration.Service.Steps
{
    public class AdditionalFilesMigration : IStep
    {
        public void Do(MigrationEntity entity, Report report)
        {
            var additionalDirs = GetAdditionalFilesDirs(entity);
            if (additionalDirs.Count == 0)
            {
                return;
            }

            // The source version comes from the entity's BasePath, so files are read from that
            // version's libraries folder.
            var ver = BELRAVELEnvironment.GetEntityPrefix(entity.BasePath);
            foreach (var dir in additionalDirs)
            {
                var sourcefolder = Path.Combine(BELRAVELEnvironment.GetSourceLibrariesFolder(ver), dir);
                var targetfolder = Path.Combine(BELRAVELEnvironment.CurrentProductLibrariesFolder, dir);

                foreach (var r in LibraryMigration.StartMigration(sourcefolder, targetfolder))
                {
                    report.Append(r);
                }
            }
        }

        private List<string> GetAdditionalFilesDirs(MigrationEntity entity)
        {
            var additionalDirs = new List<string>();
            string value;
            if (entity.Configurations.TryGetValue("EnumerationMappings", out value))
            {
                // The text before the last backslash is kept, so Enums\Map.xml gives Enums. A
                // value with no backslash makes LastIndexOf return -1, and Substring then throws
                // ArgumentOutOfRangeException.
                additionalDirs.Add(value.Substring(0, value.LastIndexOf("\\")));
            }

            if (entity.Configurations.TryGetValue("DescriptiveText", out value))
            {
                var realDir = value.Substring(0, value.LastIndexOf("\\"));
                // This check stops a folder shared by several files from being copied twice. The
                // comparison is ordinal, so folders that differ only in case are both kept.
                if (!additionalDirs.Contains(realDir))
                {
                    additionalDirs.Add(realDir);
                }
            }

            if (entity.Configurations.TryGetValue("StockpileViewTabs", out value))
            {
                var realDir = value.Substring(0, value.LastIndexOf("\\"));
                if (!additionalDirs.Contains(realDir))
                {
                    additionalDirs.Add(realDir);
                }
            }

            return additionalDirs;
        }
    }
}
