/*
 * Copies a fixed set of database tables from a workspace's old database into its new one as one
 * migration step. CreateDataAdapter picks an OLE DB or ODBC adapter from the workspace's
 * connection type and chooses the old or new connection string. Do then reads each table in full
 * from the old database. Inside a single transaction on the new database, it deletes the target
 * table's rows and inserts the copied ones. Progress and failures go to the report, and any
 * failure rolls back all tables before the exception is rethrown.
 */
using BELRAVEL.Migration.Service.Entities;
using BELRAVEL.Migration.Service.Steps;
using BELRAVEL.Shared.Utilities;
using System;
using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Threading;

namespace BELRAVEL.Migration.Service.DataAcess
{
    /// <summary>
    /// This class is used to migration data which are not stored in workspace's model files.
    /// </summary>
    public class BELRAVELDataMigration : IStep
    {
        private const string OLEDB = "[oledb]";
        private const string ODBC = "[odbc]";

        /// <summary>
        /// {0} takes a table name from Tables, and both statements act on whole tables.
        /// </summary>
        private const string SQLSelect = "Select * from {0}";
        private const string SQLDelete = "delete from {0} ";
        private const string SQLUpdate = "UPDATE DisplayNameToOid SET DisplayName='{0}' WHERE DisplayName='{1}'";
        public string V8WorkspaceFolder { get; set; }

        public string V9WorkspaceFolder { get; set; }

        /// <summary>
        /// Each folder is resolved through the registry for the given version prefix. It is an
        /// empty string when that product or folder is absent.
        /// </summary>
        public BELRAVELDataMigration()
        {
            V8WorkspaceFolder = BELRAVELEnvironment.GetSourceWorkspaceFolder("AZ171");
            V9WorkspaceFolder = BELRAVELEnvironment.GetSourceWorkspaceFolder("AZ181");
        }

        /// <summary>
        /// With isNew, the workspace's current connection string is used, falling back to the
        /// migrated workspace's old string when it is empty; otherwise the old string is used. The
        /// type match ignores case, so "[ODBC]" picks the ODBC adapter, and any other value throws
        /// NotImplementedException.
        /// </summary>
        internal IDataAdapter CreateDataAdapter(Workspace wsp, bool isNew = false)
        {
            string connectionString;
            if (isNew)
            {
                connectionString = wsp.ConnectionString;
                if (string.IsNullOrEmpty(connectionString))
                    connectionString = wsp.GetMigratedWorkspce().OldConnectionString;
            }
            else
            {
                connectionString = wsp.OldConnectionString;
            }

            if (OLEDB.Equals(wsp.DatabaseConnectionType, StringComparison.OrdinalIgnoreCase))
                return new BELRAVELOleDBDataAdapter(connectionString);
            else if (ODBC.Equals(wsp.DatabaseConnectionType, StringComparison.OrdinalIgnoreCase))
                return new ABEODBCDataAdapter(connectionString);
            else
                throw new NotImplementedException();
        }

        /// <summary>
        /// it will backup all the tables which need migration to workspce's folder.
        /// </summary>
        /// <param name="entity">workspace</param>
        public void Do(MigrationEntity entity, Report report)
        {
            // Any entity that is not a Workspace is rejected before a connection is opened.
            Workspace wsp = entity as Workspace;
            if (wsp == null) throw new Exception("Only workspace require executing data migration.");

            IDataAdapter dataAdapter_Old = CreateDataAdapter(wsp);
            IDataAdapter dataAdapter_New = CreateDataAdapter(wsp, true);

            using (IDbConnection connOld = dataAdapter_Old.CreateConnection())
            {
                using (IDbConnection connNew = dataAdapter_New.CreateConnection())
                {
                    IDbTransaction transaction = null;

                    connOld.Open();
                    connNew.Open();
                    try
                    {
                        // Only the new database is written, so only its connection carries a
                        // transaction; reads from the old one run without it.
                        transaction = connNew.BeginTransaction();
                        report.Append(new ReportEntity() { Type = "Migrating Data", Result = "Start", ItemName = "Begin transaction......" });

                        // Tables go in array order, and each is fully replaced: a table that
                        // returns no rows from the source ends up empty in the target.
                        foreach (string table in Tables)
                        {
                            report.Append(new ReportEntity() { Type = "Migrating Data", Result = "Start", ItemName = "Migrating data table: " + table });
                            string sql = string.Format(SQLSelect, table);
                            IDbCommand selectCommand_old = dataAdapter_Old.CreateCommand(sql, connOld);
                            DataTable dataTable = dataAdapter_Old.GetData(selectCommand_old);

                            IDbCommand selectCommand_new = dataAdapter_New.CreateCommand(sql, connNew);
                            IDbCommand deleteCommand = dataAdapter_New.CreateCommand(string.Format(SQLDelete, table), connNew);

                            // Both commands join the transaction, so the delete and the inserts
                            // built from the select command are undone together on failure.
                            deleteCommand.Transaction = transaction;
                            selectCommand_new.Transaction = transaction;

                            dataAdapter_New.SaveData(deleteCommand, selectCommand_new, dataTable);
                            selectCommand_new.Dispose(); selectCommand_new = null;
                            deleteCommand.Dispose(); deleteCommand = null;

                            report.Append(new ReportEntity() { Type = "Migrating Data", Result = "Success", ItemName = "Migrating data table: " + table });
                        }

                        // Nothing in the new database is committed until every table has been
                        // copied.
                        transaction.Commit();
                        report.Append(new ReportEntity() { Type = "Migrating Data", Result = "Success", ItemName = "Committed transaction." });

                        connNew.Close();
                        // Polls every 500 ms, appending a wait entry each time, until the state
                        // reports Closed.
                        while (connNew.State != ConnectionState.Closed)
                        {
                            Thread.Sleep(500);
                            report.Append(new ReportEntity() { Type = "Close Connection", Result = "Wait...", ItemName = string.Format("Closing database connection") });
                        }
                        report.Append(new ReportEntity() { Type = "Close Connection", Result = "Success", ItemName = string.Format("Closing database connection") });
                        connNew.Dispose();
                        connOld.Close();
                        connOld.Dispose();
                    }
                    catch (Exception ex)
                    {
                        // A failing rollback is only reported, so the original exception is still
                        // the one rethrown below.
                        try
                        {
                            transaction.Rollback();
                            report.Append(new ReportEntity() { Type = "Migrating Data", Result = "Error", ItemName = "Rollback transaction!!!" });
                        }
                        catch (Exception e2)
                        {
                            report.Append(new ReportEntity() { Type = "Migrating Data", Result = "Error", ItemName = "Rollback transaction!!!" + e2.Message });
                        }
                        report.Append(new ReportEntity() { Type = "Migrating Data", Result = "Failed", ItemName = ex.ToString() });
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// The tables copied by Do, in this order; each name goes straight into the SELECT and
        /// DELETE text.
        /// </summary>
        private string[] Tables = new string[]{ "tblZAudit130","tblZAttributeChanges130", "tblZAttributes130", "tblZDatumBlob170",
            "tblZDatumOverflow130","tblZTransactions130","DisplayNameToOid","OidToClassNames"};
    }
}
