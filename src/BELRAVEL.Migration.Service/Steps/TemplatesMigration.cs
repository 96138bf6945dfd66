/*
 * Copies the folder named by the entity's Templates configuration value from the source version's
 * libraries folder to the current product's libraries folder. Each file result is appended to the
 * report. Nothing happens when the key is absent.
 */
using System.IO;
using BELRAVEL.Migration.Service.Entities;
using BELRAVEL.Migration.Service.Utilities;
using BELRAVEL.Shared.Utilities;

namespace BELRAVEL.Migration.Service.Steps
{
    public class TemplatesMigration : IStep
    {
        public void Do(MigrationEntity entity, Report report)
        {
            var templatesKey = "Templates";
            var templates = "";
            if (!entity.Configurations.TryGetValue(templatesKey, out templates))
            {
                return;
            }
            var ver = BELRAVELEnvironment.GetEntityPrefix(entity.BasePath);
            // The configured value is used as a relative folder and is combined with both the
            // source and target library roots.
            var sourcefolder = Path.Combine(BELRAVELEnvironment.GetSourceLibrariesFolder(ver), templates);
            var targetfolder = Path.Combine(BELRAVELEnvironment.CurrentProductLibrariesFolder, templates);

            foreach (var r in LibraryMigration.StartMigration(sourcefolder, targetfolder))
            {
                report.Append(r);
            }

        }
    }
}
