/*
 * Base SQLite row: every table class inherits the auto-increment DbId key and a Data string.
 */
using SQLite;

namespace AlriRo.TelmeZa.Tables
{
    [Android.Runtime.Preserve(AllMembers = true)]
    public class BaseTable
    {
        public BaseTable()
        {
        }

        [PrimaryKey, AutoIncrement]
        public int DbId { get; set; }

        public string Data { get; set; }

    }
}
