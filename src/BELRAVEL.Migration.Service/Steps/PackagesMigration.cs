/*
 * Copies the subfolder named by the entity's "Packages" setting from the entity's source libraries
 * location into the current product libraries folder, and adds one report entry for each file
 * examined.
 */
using System.IO;
using BELRAVEL.Migration.Service.Entities;
using BELRAVEL.Migration.Service.Utilities;

namespace BELRAVEL.Migration.Service.Steps
{
	/// <summary>
	/// Copy packages/libraries from source to base folder
	/// </summary>
	public class PackagesMigration : IStep
	{
		public void Do(MigrationEntity entity, Report report)
		{
			var packages = "";
			// If there is no "Packages" setting, the step returns without touching the file system
			// or the report.
			if (!entity.Configurations.TryGetValue("Packages", out packages))
			{
				//break process
				return;
			}

			var entityPrefix = Shared.Utilities.BELRAVELEnvironment.GetEntityPrefix(entity.BasePath);

			var sourcefolder = Path.Combine(Shared.Utilities.BELRAVELEnvironment.GetSourceLibrariesFolder(entityPrefix), packages);
			var targetfolder = Path.Combine(Shared.Utilities.BELRAVELEnvironment.CurrentProductLibrariesFolder, packages);

			// StartMigration is lazy, so its folder checks, its DirectoryNotFoundException and its
			// copies all happen only as the loop below enumerates it.
			var existings = LibraryMigration.StartMigration(sourcefolder, targetfolder);

			foreach (var item in existings)
			{
				report.Append(item);
			}
		}
	}
}
