/*
 * Classifies what happened to each file. The Description texts become the report entry Type
 * through LibraryMigration.GetDescription.
 */
using System.ComponentModel;

namespace BELRAVEL.Migration.Service.Utilities
{
	/// <summary>
	/// Migration type
	/// </summary>
	public enum MigrationType
	{
		[Description("Same Version")]
		SameVersion = 0,
		[Description("New Version")]
		NewVersion = 1,
		[Description("Overwrite")]
		Overwrite = 2,
		[Description("Create")]
		Create = 3
	}
}
