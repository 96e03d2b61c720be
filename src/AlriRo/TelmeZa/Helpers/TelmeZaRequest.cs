using System;
using SQLite;

namespace AlriRo.TelmeZa.Helpers
{
    [Android.Runtime.Preserve(AllMembers = true)]
    public class TelmeZaRequest
    {
        /// <summary>
        /// The Type value is meant to be one of the TelmeZaMethods constants. Args are positional
        /// parameters for Query.
        /// </summary>
        public string Table { get; set; }
        public string Type { get; set; }
        public string Query { get; set; }
        public string Callback { get; set; }
        public object[] Args { get; set; }
    }

    public class TelmeZaMethods
    {
        /// <summary>
        /// Request Type values. They are plain strings, so a misspelled value matches none of them.
        /// </summary>
        public const string EXEC_DEFF_QUERY = "EXEC_DEFF_QUERY";
        public const string EXEC_QUERY = "EXEC_QUERY";
        public const string EXEC_SCALAR = "EXEC_SCALAR";
        public const string EXEC_NON_QUERY = "EXEC_NON_QUERY";
    }
}
