using System.Data;
using System.Data.SqlClient;


/// <summary>
/// Interface creado para una mejor interaccion con los DataProviders
/// </summary>
namespace BELRAVEL.Migration.Service.DataAcess
{
    /// <summary>
    /// Exposes provider work only through IDbConnection and IDbCommand, keeping callers independent
    /// of SqlClient types.
    /// </summary>
    public interface IDataAdapter
    {
        string ConnectionString { get; set; }
        DataTable GetData(IDbCommand selectCommand);
        IDbConnection CreateConnection();
        IDbCommand CreateCommand(string cmdText, IDbConnection conn);
        void SaveData(IDbCommand delete, IDbCommand select, DataTable datatable);
    }
}
