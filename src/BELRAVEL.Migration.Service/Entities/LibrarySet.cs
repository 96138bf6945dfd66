/*
 * Adds nothing to MigrationEntity and inherits its configuration parsing and path resolution.
 */
namespace BELRAVEL.Migration.Service.Entities
{
  public class LibrarySet : MigrationEntity
  {
  }
}
