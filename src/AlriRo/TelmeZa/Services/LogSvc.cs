/*
 * Stores Log rows and creates the table first; an upsert with no DbId always inserts.
 */
using AlriRo.TelmeZa.Tables;
using SQLite;

namespace AlriRo.TelmeZa.Services
{
    public class LogSvc : BaseSrv<Log>
    {
        public LogSvc(SQLiteConnection conn) : base(conn)
        {
            TryCreateTable();
            _table = _connection.Table<Log>();
        }
    }
}
