/*
 * Owns one SQLite connection, opened on construction at a default file in the Personal folder or
 * at a given path, and hands out one service per table, all sharing that connection. The first
 * access to each service creates it, and that also creates its table. TryExecute answers text
 * requests: EXEC_QUERY returns rows as JSON, and EXEC_NON_QUERY returns the affected row count or
 * an error message.
 */
using AlriRo.TelmeZa.Helpers;
using AlriRo.TelmeZa.Services;
using Newtonsoft.Json;
using SQLite;
using SQLitePCL;
using System;
using System.Collections.Generic;
using System.IO;


namespace AlriRo.TelmeZa
{

    public class TelmeZaUnitOfWork
    {
        private const string TAG = "TelmeZaUnitOfWork";
        private SQLiteConnection _connection;

        private ApiCallSvc _apiCallSvc;
        private TenantSvc _tenantSVC;
        private FileManagerSvc _fileManagerSVC;
        private LogSvc _logSVC;


        /// <summary>
        /// Field initializers run before the constructor body, so the path constructor overwrites
        /// this default before it opens the connection.
        /// </summary>
        string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "zalvemex.db");

        public TelmeZaUnitOfWork()
        {
            _connection = new SQLiteConnection(path);
        }

        public TelmeZaUnitOfWork(string dbPath)
        {
            path = dbPath;
            _connection = new SQLiteConnection(path);
        }

        public ApiCallSvc ApiCall
        {
            // The first access builds the service, which creates its table; later accesses return
            // the same instance.
            get { return _apiCallSvc ?? (_apiCallSvc = new ApiCallSvc(_connection)); }
        }


        public TenantSvc Tenant
        {
            get { return _tenantSVC ?? (_tenantSVC = new TenantSvc(_connection)); }
        }

        public FileManagerSvc FileManager
        {
            get { return _fileManagerSVC ?? (_fileManagerSVC = new FileManagerSvc(_connection)); }
        }

        public LogSvc Log
        {
            get { return _logSVC ?? (_logSVC = new LogSvc(_connection)); }
        }

        /// <summary>
        /// General purpose method for executing queries on desktop
        /// </summary>
        /// <param name="req">TelmeZaRequest</param>
        /// <param name="res"></param>
        public void TryExecute(TelmeZaRequest req, out string res)
        {
            res = "";
            var table = req.Table.ToUpper();
            // Type and Table are upper-cased, so both must be non-null, and type names match in
            // any case; "exec_query" works, for example.
            var type = req.Type.ToUpper();
            var strQuery = req.Query;

            switch (type)
            {
                case "EXEC_QUERY":
                    // Args are not used on this path; the result is a JSON array with one object
                    // per row, keyed by column name, with every value as text, such as
                    // [{"Id":"1"}].
                    var obj = RunCustomQuery(strQuery);
                    res = JsonConvert.SerializeObject(obj);
                    break;
                case "EXEC_NON_QUERY":
                    try
                    {
                        SQLiteCommand cmd = null;
                        if (req.Args != null)
                            //execute query with parameters, safer
                            cmd = _connection.CreateCommand(strQuery, req.Args);
                        else
                            cmd = _connection.CreateCommand(strQuery);

                        // Returns the affected row count as text, such as "3"; on failure, res
                        // holds the exception message instead.
                        res = cmd.ExecuteNonQuery().ToString();
                    }
                    catch (Exception e)
                    {
                        res = e.Message;
                        TraceLog.Unexpected(TAG, e, nameof(TryExecute));
                    }
                    break;
                default:
                    res = "TelmeZaUnitOfWork: Method was not supported by the worker.";
                    break;
            }
        }

        #region local methods
        /// <summary>
        /// Run query string and store resulting data in a Model
        /// </summary>
        /// <param name="sqlString"></param>
        /// <returns></returns>
        private List<Dictionary<string, object>> RunCustomQuery(string sqlString)
        {
            List<Dictionary<string, object>> model = new List<Dictionary<string, object>>();
            sqlite3_stmt stmt = null;
            try
            {
                stmt = SQLite3.Prepare2(_connection.Handle, sqlString);
                int resultColumnCount = SQLite3.ColumnCount(stmt);
                // Any step result other than Row, including an error code, ends the loop, and the
                // rows read so far are returned.
                while (SQLite3.Step(stmt) == SQLite3.Result.Row)
                {
                    Dictionary<string, object> row = new Dictionary<string, object>();
                    model.Add(row);
                    for (int i = 0; i < resultColumnCount; i++)
                    {
                        var columnName = SQLite3.ColumnName(stmt, i);
                        var columnValue = SQLite3.ColumnString(stmt, i);
                        // If a query names the same column twice, Add throws on the second one;
                        // the catch then appends an error entry after the rows already read.
                        row.Add(columnName, columnValue);
                    }
                }

                return model;
            }
            catch (Exception e)
            {
                var error = new Dictionary<string, object>();
                // The error entry is keyed by TAG, so the caller sees it as one extra row with a
                // single column.
                error.Add(TAG, e.Message);
                model.Add(error);
                TraceLog.Unexpected(TAG, e, nameof(RunCustomQuery));
                return model;
            }
            finally
            {
                // The return value was taken before this runs, so clearing the local does not
                // change what the caller receives.
                model = null;

                if (stmt != null)
                {
                    // Runs on both the return path and the exception path, so a prepared statement
                    // is released either way.
                    SQLite3.Finalize(stmt);
                }
            }
        }
        #endregion
    }
}
