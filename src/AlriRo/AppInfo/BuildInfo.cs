/*
 * Holds the build-time settings read from XML: the push log address, the API base URL and token,
 * and feature flags.
 */
using Android.Runtime;
using System;
using System.Xml.Serialization;

namespace AlriRo.AppInfo
{
    [Preserve(AllMembers = true)]
    [XmlRoot("BuildInfo")]
    [XmlType("BuildInfo")]
    public class BuildInfo
    {
        #region PushAPIData

        [XmlIgnore]
        public Uri PLSURI
        {
            // A new Uri is built on every read, so a null address throws ArgumentNullException and
            // a relative or malformed one throws UriFormatException.
            get
            {
                return new Uri(PushLogServiceAddress);
            }
        }

        public string PushLogServiceAddress { get; set; }

        #endregion !PushAPIData!


        #region API Data
        public string Domain { get; set; }

        /// <summary>
        /// ANAPI needs this URL and APIv2Token to be non-blank, or building its HttpClient throws.
        /// </summary>
        public string APIv2Url { get; set; }

        public string APIv2Token { get; set; }
        #endregion !API Data!

        #region Branch
        public string BranchAPIKey { get; set; }
        #endregion


        public bool IsPrivate { get; set; }

        public bool HasGeoPush { get; set; }

        public bool HasCategory { get; set; }
    }
}
