/*
 * Converts between "native:" URLs and an action, data and query values. Parse splits off the
 * action at the first "/", lowercases it and unescapes the data; ToString rebuilds such a string.
 * For example, "native:Camera/a%20b?x=1" parses to action "camera", data "a b" and x = "1". Query
 * values are split off only for the camera action; for other actions any "?" stays part of the
 * data.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace AlriRo.Footer
{
    public class FooterNativeUri
    {
        public const string SCHEME_WITH_DELIM = "native:";

        private IDictionary<string, string> _queryValues;

        public string Action { get; set; }

        public string Data { get; set; }

        public IDictionary<string, string> QueryValues
        {
            get
            {
                // Reading this creates an empty dictionary when none is set, so callers never get
                // null; ToString skips the "?" part for an empty one.
                return _queryValues ?? (_queryValues = new Dictionary<string, string>());
            }
            set
            {
                _queryValues = value;
            }
        }

        /// <summary>
        /// Creates a string from this instance representing the url to invoke on this tenant
        /// </summary>
        public override string ToString()
        {
            StringBuilder strB = new StringBuilder(SCHEME_WITH_DELIM);

            // The action is written as it is and not lowercased, so "native:" followed by "/"
            // comes out when Action is null.
            strB.Append(Action).Append('/');

            if (!string.IsNullOrWhiteSpace(Data))
            {
                strB.Append(Uri.EscapeUriString(Data));
            }

            if (_queryValues != null && _queryValues.Count > 0)
            {
                strB.Append('?');

                foreach(var item in _queryValues)
                {
                    // Values are escaped, as ParseQueryValues unescapes them.
                    strB.Append(item.Key).Append('=').Append(Uri.EscapeDataString(item.Value ?? string.Empty)).Append('&');
                }

                // Removes the "&" left after the last pair, so {x:"1", y:"2"} gives "?x=1&y=2".
                strB.Remove(strB.Length - 1, 1);
            }

            return strB.ToString();
        }

        public static bool IsNativeUri(string uri)
        {
            if (String.IsNullOrWhiteSpace(uri))
            {
                return false;
            }

            // The check ignores case, so "NATIVE:camera" also counts.
            return uri.StartsWith(SCHEME_WITH_DELIM, StringComparison.OrdinalIgnoreCase);
        }

        public static FooterNativeUri Parse(string url)
        {
            if (!IsNativeUri(url))
            {
                throw new ArgumentOutOfRangeException("url", url, "Url is not a 'native' uri");
            }

            var uData = url.Substring(SCHEME_WITH_DELIM.Length);

            string data = null;
            string action = null;
            IDictionary<string, string> queryData;

            if (uData.Contains("/"))
            {
                // Only the first "/" splits, so "open/a/b" gives action "open" and data "a/b".
                // Without any "/", the whole rest is the action and data stays null.
                var parts = uData.Split(new[] { '/' }, 2);
                uData = parts[0];
                data = parts[1];
            }

            // Ensure uData (action) is lowercase
            // * 'camera' == 'camera'
            // * 'camera' == 'cAmEra'
            // * 'Camera' == 'camera'
            // * 'CAMERA' == 'camera'
            action = uData.ToLowerInvariant();

            queryData = null;
            // QueryData route (
            if (action == "camera" && data != null && data.Contains("?"))
            {
                var qryParts = data.Split(new[] { '?' }, 2);
                data = qryParts[0];
                queryData = ParseQueryValues(qryParts[1]);
            }

            // Blank data becomes null, so "native:camera/" and "native:camera" parse the same way.
            if (string.IsNullOrWhiteSpace(data))
            {
                data = null;
            }
            else
            {
                data = Uri.UnescapeDataString(data);
            }

            return new FooterNativeUri { Action = action, Data = data, QueryValues = queryData };
        }

        /// <summary>
        /// Parses "a=1&amp;b" into {a:"1", b:null}, and a leading "?" is ignored. Values are
        /// unescaped but keys are not. A repeated key, including two empty segments such as
        /// "&amp;&amp;", makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public static IDictionary<string, string> ParseQueryValues(string query)
        {
            if (string.IsNullOrWhiteSpace(query))
            {
                return null;
            }

            if (query.StartsWith("?"))
            {
                query = query.Substring(1);
            }

            var qryParts = query.Split('&');

            if (qryParts.Length == 0)
            {
                return null;
            }

            var dict = new Dictionary<string, string>(qryParts.Length);

            foreach(var item in qryParts)
            {
                if (!item.Contains("="))
                {
                    dict.Add(item, null);
                    continue;
                }

                var parts = item.Split(new[] { '=' }, 2);
                dict.Add(parts[0], Uri.UnescapeDataString(parts[1]));
            }

            return dict;
        }
    }
}
