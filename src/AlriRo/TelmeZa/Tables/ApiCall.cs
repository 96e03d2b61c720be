/*
 * SQLite row for an API endpoint, the time it was called and an expiration value.
 */
using System;
using SQLite;

namespace AlriRo.TelmeZa.Tables
{
    [Android.Runtime.Preserve(AllMembers = true)]
    public class ApiCall : BaseTable
    {
        public ApiCall()
        {
        }

        public string EndPoint { get; set; }

        public int Expiration { get; set; }

        public DateTime CallDate { get; set; }
    }
}
