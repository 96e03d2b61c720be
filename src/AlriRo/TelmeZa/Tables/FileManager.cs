/*
 * SQLite row linking a file URL to a file location, along with its FileType.
 */
using System;
using SQLite;

namespace AlriRo.TelmeZa.Tables
{
    [Android.Runtime.Preserve(AllMembers = true)]
    public class FileManager : BaseTable
    {
        public FileManager()
        {
        }

        public string FileUrl { get; set; }

        public string FileLoc { get; set; }

        public FileType Type { get; set; }
    }
}
