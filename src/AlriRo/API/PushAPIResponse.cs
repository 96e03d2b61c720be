/*
 * Holds one push entry as the API sends it in JSON and turns it into the Log row stored locally.
 * Preserve keeps the members that Json.NET only reaches by reflection.
 */
using System;
using System.Collections.Generic;
using AlriRo.TelmeZa.Tables;

namespace AlriRo.API
{
    [Android.Runtime.Preserve(AllMembers = true)]
    public class PushAPIResponse
    {
        public int Id { get; set; }

        public string Title { get; set; }

        public string Url { get; set; }

        public string Message { get; set; }

        public DateTime DateSent { get; set; }

        public bool IsExternalLink { get; set; }

        public string MediaImage { get; set; }

        public bool IsTenant { get; set; }

        public IEnumerable<string> Sources { get; set; }

        public Log ToLogs()
        {
            // Sources becomes one comma-joined string, because the Log column is a single string:
            // ["a","b"] gives "a,b", and null gives "".
            return new Log
            {
                Id = Id,
                Message = Message,
                Title = Title,
                Url = Url,
                DateSent = DateSent,
                IsTenant = IsTenant,
                Sources = Sources == null ? "" : string.Join(",", Sources),
            };
        }
    }
}
