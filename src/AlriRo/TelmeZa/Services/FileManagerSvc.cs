using AlriRo.TelmeZa.Tables;
using SQLite;

namespace AlriRo.TelmeZa.Services
{
    public class FileManagerSvc : BaseSrv<FileManager>
    {
        public FileManagerSvc(SQLiteConnection conn) : base(conn)
        {
            TryCreateTable();
            _table = _connection.Table<FileManager>();
        }
    }
}
