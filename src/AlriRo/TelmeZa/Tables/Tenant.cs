/*
 * SQLite row for one tenant of an app. FetchTenantAsync builds it through
 * TenantAPIResponse.ToTenant, with its name, URLs, contact links and display settings. The row key
 * is DbId, inherited from BaseTable.
 */
using SQLite;

namespace AlriRo.TelmeZa.Tables
{
    [Android.Runtime.Preserve(AllMembers = true)]
    public class Tenant : BaseTable
    {
        /// <summary>
        /// Id is a plain column, separate from DbId, the auto-increment key of the local table.
        /// </summary>
        public int Id { get; set; }

        public int AppId { get; set; }

		public string Name { get; set; }

		public string Url { get; set; }

		public string SplashUrl { get; set; }

		public string IconUrl { get; set; }

        public string FooterUrl { get; set; }

        public int DisplayOrder { get; set; }

        public bool Hidden { get; set; }

		public string ShareContent { get; set; }

		public string BranchUrl { get; set; }

		public string Description { get; set; }

		public string FacebookLink { get; set; }

		public string TwitterLink { get; set; }

		public string LinkedInLink { get; set; }

		public string GooglePlus { get; set; }

		public string Phone { get; set; }

		public string SupportEmail { get; set; }

		public string SupportSite { get; set; }

		public string IonicTemplateId { get; set; }

        public bool Notify { get; set; }

    }
}
