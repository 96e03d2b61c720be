using AlriRo.TelmeZa.Tables;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace AlriRo.TelmeZa.Services
{
    /// <summary>
    /// Data access for one table type. A subclass must set _table in its constructor, since every
    /// read goes through it.
    /// </summary>
    public class BaseSrv<T> where T : BaseTable
    {
        private const string TAG = "BaseSrv";
        protected SQLiteConnection _connection;
        protected TableQuery<T> _table;


        public BaseSrv(SQLiteConnection conn)
        {
            // Rejects null with ArgumentException, not ArgumentNullException.
            if (conn == null)
                throw new ArgumentException("BaseSrv: No sqlite connection.");

            _connection = conn;

        }

        public T Get(Expression<Func<T, bool>> query)
        {
            // Null when nothing matches.
            T rtnObj = _table.FirstOrDefault(query);
            return rtnObj;
        }

        public IEnumerable<T> Find(Expression<Func<T, bool>> query)
        {
            // Lazy: the query runs when enumerated, and again on every enumeration.
            return this._table.Where(query);
        }

        /// <summary>
        /// Insert or replace an object
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public int InsertOrReplace(T data)
        {
            var qry = _table.Connection;
            // A row never stored (DbId 0) replaces the stored row it stands for, else it is inserted.
            if (data.DbId == 0)
            {
                var stored = Stored(data);
                if (stored == null)
                    return qry.Insert(data);
                // Copying the stored key makes the call below overwrite that row instead of adding
                // one.
                data.DbId = stored.DbId;
            }
            // With a nonzero DbId, the row with that key is replaced, or added if absent.
            var result = qry.InsertOrReplace(data);
            return result;
        }

        /// <summary>
        /// The stored row that an object not yet stored stands for, found by its own key.
        /// </summary>
        protected virtual T Stored(T data)
        {
            // Without an override, an unsaved object always becomes a new row.
            return null;
        }

        /// <summary>
        /// Insert single object
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public int Insert(T data)
        {
            var qry = _table.Connection;
            var result = qry.Insert(data);
            return result;
        }
        /// <summary>
        /// insert multiple objects to the same table.
        /// Note: This is better than inserting multiple objects one by one.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public int InsertAll(T[] data)
        {
            var qry = _table.Connection;
            var result = qry.InsertAll(data);
            return result;
        }
        /// <summary>
        /// Run a deffered query
        /// </summary>
        /// <param name="query">query string</param>
        /// <param name="args">any parameters needed in the query</param>
        /// <returns>IEnumerator similar to the data type of the return data is IEnumerable</returns>
        public IEnumerable<T> ExecuteDeferredQuery(string query, params object[] args)
        {
            // Args are bound as parameters in order, not spliced into the text.
            var qry = _connection.CreateCommand(query, args);
            // Rows are read during enumeration, so the connection must stay open until then.
            var result = qry.ExecuteDeferredQuery<T>();

            return result;
        }

        /// <summary>
        /// Run any query string
        /// </summary>
        /// <param name="query"></param>
        /// <param name="args">any parameters needed in the query</param>
        /// <returns></returns>
        public List<T> ExecuteQuery(string query, params object[] args)
        {
            var stm = _connection.CreateCommand(query, args);
            var result = stm.ExecuteQuery<T>();

            return result;
        }

        /// <summary>
        /// Execute a query and get the first returned value.
        /// </summary>
        /// <param name="query"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public string ExecuteScalar(string query, params object[] args)
        {
            var stm = _connection.CreateCommand(query, args);
            // First column of the first row, as text.
            var result = stm.ExecuteScalar<string>();
            return result;
        }

        /// <summary>
        /// Create a Sqlite table based on the Type of T
        /// </summary>
        public void TryCreateTable()
        {
            // Creates the table if absent. On an existing table the rows stay in place.
            _connection.CreateTable<T>();
        }

        /// <summary>
        /// Method must match exactly, case included. Any other value leaves result empty. The
        /// deferred query is enumerated while being serialized.
        /// </summary>
        public void TryExec(string method, string query, Object[] args, out string result)
        {
            result = "";
            switch (method)
            {
                case "EXEC_DEFF_QUERY":
                    var deffered = this.ExecuteDeferredQuery(query, args);
                    result = JsonConvert.SerializeObject(deffered);
                    break;
                case "EXEC_QUERY":
                    var query1 = this.ExecuteQuery(query, args);
                    result = JsonConvert.SerializeObject(query1);
                    break;
                case "EXEC_SCALAR":
                    var query2 = this.ExecuteScalar(query, args);
                    result = JsonConvert.SerializeObject(query2);
                    break;
            }

        }
    }
}
