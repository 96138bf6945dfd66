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
            var scrarceDirs = GetAdditionalFilesDirs(entity);
            if (scrarceDirs.Count == 0)
            {
                return;
            }

            var ver = BELRAVELEnvironment.GetEntityPrefix(entity.BasePath);
            foreach (var dir in scrarceDirs)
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
            var scrarceDirs = new List<string>();
            string value;
            if (entity.Configurations.TryGetValue("EnumerationMappings", out value))
            {
                scrarceDirs.Add(value.Substring(0, value.LastIndexOf("\\")));
            }

            if (entity.Configurations.TryGetValue("DescriptiveText", out value))
            {
                var realDir = value.Substring(0, value.LastIndexOf("\\"));
                if (!scrarceDirs.Contains(realDir))
                {
                    scrarceDirs.Add(realDir);
                }
            }

            if (entity.Configurations.TryGetValue("StockpileViewTabs", out value))
            {
                var realDir = value.Substring(0, value.LastIndexOf("\\"));
                if (!scrarceDirs.Contains(realDir))
                {
                    scrarceDirs.Add(realDir);
                }
            }

            return scrarceDirs;
        }
    }
}
