using BELRAVEL.Migration.Service.Entities;

namespace BELRAVEL.Migration.Service.Steps
{
	/// <summary>
	/// Basic Migration Step interface
	/// </summary>
	public interface IStep
	{
		/// <summary>
		/// Each step reads the entity and records its outcome in the shared report.
		/// </summary>
		void Do(MigrationEntity entity, Report report);
	}
}
