/*
 * Stores ApiCall rows and creates the table when constructed; on upsert, a new row replaces the
 * stored row with the same EndPoint.
 */
using AlriRo.TelmeZa.Tables;
using SQLite;

namespace AlriRo.TelmeZa.Services
{
    public class ApiCallSvc : BaseSrv<ApiCall>
    {
        public ApiCallSvc(SQLiteConnection conn) : base(conn)
        {

            TryCreateTable();
            _table = _connection.Table<ApiCall>();
        }

        protected override ApiCall Stored(ApiCall data)
        {
            return Get(a => a.EndPoint == data.EndPoint);
        }

    }
}
