/*
 * Copies every configured library location that no other step reads. It skips the keys listed in
 * exceptDirs; most of these are the keys read by the other steps in this document. For each
 * remaining key, the folder is the value itself when it names an existing directory, or its parent
 * when it names an existing file. Each folder is then copied from the source version's libraries
 * folder to the current product's, with results appended to the report.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BELRAVEL.Migration.Service.Entities;
using BELRAVEL.Migration.Service.Utilities;
using BELRAVEL.Shared.Utilities;

namespace BELRAVEL.Migration.Service.Steps
{
    public class ScarceMigration : IStep
    {
        public void Do(MigrationEntity entity, Report report)
        {
            var scarceDirs = GetScarceDirs(entity);
            if (scarceDirs.Count == 0)
            {
                return;
            }

            var sourcefolder = "";
            var targetfolder = "";
            foreach (var dir in scarceDirs)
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
            // The trailing ';' adds an empty entry to the split array. No configuration key
            // normally matches it.
            var exceptDirs = "ClassStore;Templates;KBScriptDirectory;ManagedKBsDirectory;EnumerationMappings;" +
                             "DescriptiveText;Packages;StockpileViewTabs;SymbolPath;Datasheets;";

            var scarceDirs = new List<string>();

            foreach (var key in entity.Configurations.Keys)
            {
                // Key matching is case-sensitive, so classstore would not be excluded.
                if (exceptDirs.Split(';').Contains(key))
                {
                    continue;
                }

                var relativeDir = entity.Configurations[key];
                var ver = BELRAVELEnvironment.GetEntityPrefix(entity.BasePath);
                var dir = Path.Combine(BELRAVELEnvironment.GetSourceLibrariesFolder(ver), relativeDir);
                // An existing file contributes its parent folder, e.g. Symbols\Pipe.sym gives
                // Symbols. An existing directory contributes itself. A value naming nothing on
                // disk is ignored.
                if (File.Exists(dir))
                {
                    var index = relativeDir.LastIndexOf("\\");
                    // A file value with no backslash gives an index of -1, and Substring then
                    // throws.
                    var realDir = relativeDir.Substring(0, index);
                    if (scarceDirs.Contains(realDir))
                    {
                        continue;
                    }

                    scarceDirs.Add(realDir);
                }
                else if (Directory.Exists(dir) && !scarceDirs.Contains(relativeDir))
                {
                    scarceDirs.Add(relativeDir);
                }
            }

            return scarceDirs;
        }
    }
}
