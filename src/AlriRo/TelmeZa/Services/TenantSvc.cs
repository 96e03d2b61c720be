/*
 * Stores Tenant rows and creates the table first; on upsert, a new row replaces the stored tenant
 * with the same Id.
 */
using AlriRo.TelmeZa.Tables;
using SQLite;

namespace AlriRo.TelmeZa.Services
{
    public class TenantSvc : BaseSrv<Tenant>
    {
        public TenantSvc(SQLiteConnection conn) : base(conn)
        {

            TryCreateTable();
            _table = _connection.Table<Tenant>();
        }

        protected override Tenant Stored(Tenant data)
        {
            return Get(t => t.Id == data.Id);
        }

    }
}
