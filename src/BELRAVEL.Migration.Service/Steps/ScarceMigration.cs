using System.Collections.Generic;
using System.IO;
using BELRAVEL.Migration.Service.Entities;
using BELRAVEL.Migration.Service.Utilities;
using BELRAVEL.Shared.Utilities;

namespace BELRAVEL.Migration.Service.Steps
{
    public class ScarceMigration : IStep
    {
        public void Do(MigrationEntity entity, Report report)
        {
            var scrarceDirs = GetScarceDirs(entity);
            if (scrarceDirs.Count == 0)
            {
                return;
            }

            var sourcefolder = "";
            var targetfolder = "";
            foreach (var dir in scrarceDirs)
            {
                var ver = BELRAVELEnvironment.GetEntityPrefix(entity.BasePath);
                sourcefolder = Path.Combine(BELRAVELEnvironment.GetSourceLibrariesFolder(ver), dir);
                targetfolder = Path.Combine(BELRAVELEnvironment.CurrentProductLibrariesFolder, dir);

                foreach (var r in LibraryMigration.StartMigration(sourcefolder, targetfolder))
                {
                    report.Append(r);
                }
            }
        }

        private List<string> GetScarceDirs(MigrationEntity entity)
        {
            var exceptDirs = "ClassStore;Templates;KBScriptDirectory;ManagedKBsDirectory;EnumerationMappings;" +
                             "DescriptiveText;Packages;StockpileViewTabs;SymbolPath;Datasheets;";

            var scrarceDirs = new List<string>();

            foreach (var key in entity.Configurations.Keys)
            {
                if (exceptDirs.Contains(key))
                {
                    continue;
                }

                var relativeDir = entity.Configurations[key];
                var ver = BELRAVELEnvironment.GetEntityPrefix(entity.BasePath);
                var dir = Path.Combine(BELRAVELEnvironment.GetSourceLibrariesFolder(ver), relativeDir);
                if (File.Exists(dir))
                {
                    var index = relativeDir.LastIndexOf("\\");
                    var realDir = relativeDir.Substring(0, index);
                    if (scrarceDirs.Contains(realDir))
                    {
                        continue;
                    }

                    scrarceDirs.Add(realDir);
                }
                else if (Directory.Exists(dir) && !scrarceDirs.Contains(relativeDir))
                {
                    scrarceDirs.Add(relativeDir);
                }
            }

            return scrarceDirs;
        }
    }
}
