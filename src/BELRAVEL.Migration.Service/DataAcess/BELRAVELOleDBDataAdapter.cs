/*
 * The OLE DB counterpart of the ODBC adapter used by the migration step. It creates OLE DB
 * connections and commands, reads query results into DataTables, replaces a target table's rows
 * with supplied ones, and renames two folder display names in place. Callers open the connection
 * they pass in through the commands. SaveData and updateFolderDisplayName build their SQL from the
 * select command with an OleDbCommandBuilder.
 */
using System;
using System.Data;
using System.Data.OleDb;

namespace BELRAVEL.Migration.Service.DataAcess
{
    public class BELRAVELOleDBDataAdapter : IDataAdapter
    {
        private string connectionString;

        public BELRAVELOleDBDataAdapter(string connString)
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
            using (OleDbDataAdapter adapter = new OleDbDataAdapter() { SelectCommand = selectCommand as OleDbCommand })
            {
                var data = new DataTable();
                adapter.Fill(data);
                return data;
            }
        }

        /// <summary>
        /// Deletes all target rows, reads the now empty table for its schema, imports the incoming
        /// rows, and inserts them all. The supplied datatable is disposed at the end, so the caller
        /// must not use it afterwards.
        /// </summary>
        public void SaveData(IDbCommand deleteCommand, IDbCommand selectCommand, DataTable datatable)
        {
             OleDbDataAdapter adapter = new OleDbDataAdapter { SelectCommand = selectCommand as OleDbCommand, DeleteCommand = deleteCommand as OleDbCommand };
             adapter.DeleteCommand.ExecuteNonQuery();
             var table = new DataTable();
             adapter.Fill(table);
             MergeTable(table, datatable);

             table.AcceptChanges();
             foreach (DataRow row in table.Rows)
             {
               row.SetAdded();
             }

             OleDbCommandBuilder insertCmdBldr = new OleDbCommandBuilder(adapter);
             insertCmdBldr.QuotePrefix = "[";
             insertCmdBldr.QuoteSuffix = "]";
             
             // For a connection string naming that provider, the bracket quotes are cleared and
             // column names in the generated INSERT are left unquoted.
             if (connectionString.Contains("OraOLEDB.Oracle"))
             {
                 insertCmdBldr.QuotePrefix = "";
                 insertCmdBldr.QuoteSuffix = "";
             }

             insertCmdBldr.GetInsertCommand();
             adapter.Update(table);
             insertCmdBldr.Dispose();
             table.Dispose();
             adapter.Dispose();
             datatable.Dispose();
        }

        /// <summary>
        /// ImportRow copies each row with its values and row state into dest, which already has the
        /// target's columns from the fill.
        /// </summary>
        private void MergeTable(DataTable dest, DataTable source)
        {
            DataRow[] rows = source.Select();
            for (int i = 0; i < rows.Length; i++)
            {
                dest.ImportRow(rows[i]);
            }
        }


        public IDbConnection CreateConnection()
        {
            return new OleDbConnection(connectionString);
        }

        public IDbCommand CreateCommand(string cmdText, IDbConnection conn)
        {
            return new OleDbCommand(cmdText, conn as OleDbConnection);
        }

        /// <summary>
        /// Renames rows whose DisplayName is exactly 'Equipment by Type' or 'Information by Status'
        /// by appending ' (Inactive)'. It then writes only the modified rows back through a
        /// generated UPDATE. The builder needs key column information from the select command to
        /// produce that UPDATE.
        /// </summary>
        public void updateFolderDisplayName(IDbCommand updateCommand, IDbCommand selectCommand, DataTable datatable)
        {
            OleDbDataAdapter adapter = new OleDbDataAdapter { SelectCommand = selectCommand as OleDbCommand};
            var table = new DataTable();
            adapter.Fill(table);
                
            DataRow[] drEquip = table.Select("DisplayName = 'Equipment by Type'");
            if (drEquip.Length > 0)
            {
                for (int i = 0; i < drEquip.Length; i++)
                {
                    drEquip[i]["DisplayName"] = "Equipment by Type (Inactive)";
                }
            }
            DataRow[] drIn= table.Select("DisplayName = 'Information by Status'");
            if (drIn.Length > 0)
            {
                for (int i = 0; i < drIn.Length; i++)
                {
                    drIn[i]["DisplayName"] = "Information by Status (Inactive)";
                }
            }

            OleDbCommandBuilder insertCmdBldr = new OleDbCommandBuilder(adapter);
            insertCmdBldr.QuotePrefix = "[";
            insertCmdBldr.QuoteSuffix = "]";
            adapter.UpdateCommand = insertCmdBldr.GetUpdateCommand();
            adapter.Update(table);

            table.Dispose();
            adapter.Dispose();
          
        }
 

    }
}
