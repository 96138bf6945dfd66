/*
 * Copies the folder that contains the entity's ClassStore file from the source version's libraries
 * folder to the current product's libraries folder. Each file result is appended to the report.
 * Nothing happens when the key is absent.
 */
using System.IO;
using BELRAVEL.Migration.Service.Entities;
using BELRAVEL.Migration.Service.Steps;
using BELRAVEL.Shared.Utilities;

namespace BELRAVEL.Migration.Service.Utilities
{
    public class DataModelMigration : IStep
    {
        public void Do(MigrationEntity entity, Report report)
        {
            var classStoreKey = "ClassStore";
            var classStore = "";
            if (!entity.Configurations.TryGetValue(classStoreKey, out classStore))
            {
                return;
            }

            // The file name is dropped: Model\Classes.cls gives Model. A value with no backslash
            // makes Substring throw.
            var relativeDir = classStore.Substring(0, classStore.LastIndexOf("\\"));
            var ver = BELRAVELEnvironment.GetEntityPrefix(entity.BasePath);
            var sourcefolder = Path.Combine(BELRAVELEnvironment.GetSourceLibrariesFolder(ver), relativeDir);
            var targetfolder =  Path.Combine(BELRAVELEnvironment.CurrentProductLibrariesFolder, relativeDir);

            foreach (var r in LibraryMigration.StartMigration(sourcefolder, targetfolder))
            {
                report.Append(r);
            }
        }
    }

}
