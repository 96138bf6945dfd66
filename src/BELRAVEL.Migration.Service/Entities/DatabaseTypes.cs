/*
 * Display names for the supported database source types, kept as static read-only strings so
 * callers compare against one shared value.
 */
namespace BELRAVEL.Migration.Service.Entities
{
    /// <summary>
    /// The BELRAVEL Database source type.
    /// </summary>
    public static class DatabaseTypes
    {
#pragma warning disable 1591
        public static readonly string Access = "Access";
        public static readonly string LocalDB = "MS SQL LocalDB";
        public static readonly string ODBC = "ODBC";
        public static readonly string Oracle = "Oracle";
        public static readonly string SqlServer = "SQL Server";
#pragma warning restore 1591
    }
}
