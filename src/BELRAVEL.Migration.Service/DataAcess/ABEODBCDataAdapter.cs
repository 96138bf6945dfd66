/*
 * Moves data through ODBC for the migration step. It creates ODBC connections and commands from a
 * stored connection string, reads a query's result into a DataTable, and replaces a target table's
 * contents with supplied rows. Callers create the connection and commands here and open the
 * connection themselves, then pass the commands back to GetData or SaveData.
 */
using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;

namespace BELRAVEL.Migration.Service.DataAcess
{
    public class ABEODBCDataAdapter: IDataAdapter
    {
        private string connectionString;

        public ABEODBCDataAdapter(string connString)
        {
            connectionString = connString;
        }

        public string ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value; }
        }

        public DataTable GetData(IDbCommand selectCommand)
        {
            using (OdbcDataAdapter adapter = new OdbcDataAdapter { SelectCommand = selectCommand as OdbcCommand})
            {
                var data = new DataTable();
                adapter.Fill(data);
                return data;
            }
        }

        public void SaveData(IDbCommand deleteCommand, IDbCommand selectCommand, DataTable datatable)
        {
            OdbcDataAdapter adapter = new OdbcDataAdapter { SelectCommand = selectCommand as OdbcCommand,DeleteCommand = deleteCommand as OdbcCommand};
            // This runs on the command's own connection and transaction, so the caller must
            // already have opened it. The fill below then sees the emptied table, which gives the
            // target's columns with no rows.
            adapter.DeleteCommand.ExecuteNonQuery();

            var table = new DataTable();
            adapter.Fill(table);
            // Columns of the incoming table that the target lacks are dropped by
            // MissingSchemaAction.Ignore.
            table.Merge(datatable, true, MissingSchemaAction.Ignore);

            // SetAdded works only on Unchanged rows, so accepting first lets every merged row
            // become Added, and Update then issues one INSERT per row.
            table.AcceptChanges();
            foreach (DataRow row in table.Rows)
            {
                row.SetAdded();
            }

            OdbcCommandBuilder insertCmdBldr = new OdbcCommandBuilder(adapter);
            insertCmdBldr.QuotePrefix = "[";
            insertCmdBldr.QuoteSuffix = "]";
            insertCmdBldr.GetInsertCommand();
            adapter.Update(table);
        }

        public IDbConnection CreateConnection()
        {
            return new OdbcConnection(connectionString);
        }

        public IDbCommand CreateCommand(string cmdText, IDbConnection conn)
        {
            return new OdbcCommand(cmdText, conn as OdbcConnection);
        }
    }
}
