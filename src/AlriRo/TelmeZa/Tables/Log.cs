/*
 * SQLite row for one push entry, filled by PushAPIResponse.ToLogs, with Sources stored as a
 * comma-joined string.
 */
using System;

namespace AlriRo.TelmeZa.Tables
{
	public class Log : BaseTable
    {
        /// <summary>
        /// Preserve is applied to this property only, not to the whole class.
        /// </summary>
        [Android.Runtime.PreserveAttribute(AllMembers = true)]
        public int Id { get; set; }

		public string Title { get; set; }

		public string Url { get; set; }

		public string Message { get; set; }

		public DateTime DateSent { get; set; }

		public bool IsExternalLink { get; set; }

		public string MediaImage { get; set; }

		public bool IsTenant { get; set; }

		public string Sources { get; set; }
    }
}
