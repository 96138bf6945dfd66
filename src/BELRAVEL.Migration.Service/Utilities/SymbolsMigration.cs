/*
 * Does the same work as the packages step, but takes the subfolder from the "SymbolPath" setting.
 * It copies that folder from the entity's source libraries location into the current product
 * libraries folder and reports each file.
 */
using System.IO;
using BELRAVEL.Migration.Service.Entities;
using BELRAVEL.Migration.Service.Steps;
using BELRAVEL.Shared.Utilities;

namespace BELRAVEL.Migration.Service.Utilities
{
	/// <summary>
	/// Copy symbol folder from source to base folder
	/// </summary>
	public class SymbolsMigration : IStep
	{
		public void Do(MigrationEntity entity, Report report)
		{
			var packages = "";
			// If "SymbolPath" is missing, the step ends with nothing reported. Here packages holds
			// the symbol subfolder name.
			if (!entity.Configurations.TryGetValue("SymbolPath", out packages))
			{
				//break process
				return;
			}

			var entityPrefix = BELRAVELEnvironment.GetEntityPrefix(entity.BasePath);

			var sourcefolder = Path.Combine(BELRAVELEnvironment.GetSourceLibrariesFolder(entityPrefix), packages);
			var targetfolder = Path.Combine(BELRAVELEnvironment.CurrentProductLibrariesFolder,packages);
			
			// Enumerating the result in the loop below is what performs the copies.
			var existings = LibraryMigration.StartMigration(sourcefolder, targetfolder);
			
			foreach (var item in existings)
			{
				report.Append(item);
			}
		}
	}
}
