/*
 * Stores FileManager rows and creates the table first; on upsert, a new row replaces the stored
 * row with the same FileLoc, keeping one row per location.
 */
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

        protected override FileManager Stored(FileManager data)
        {
            return Get(f => f.FileLoc == data.FileLoc);
        }
    }
}
