/*
 * Holds a tenant as returned by the API and converts it to the local Tenant table row through
 * ToTenant. The conversion copies fields one to one, with three exceptions: DisplayName becomes
 * Name, the footer URL passes through AppC.core.GetFixedFooterUrl, and Disabled is not carried
 * over.
 */
using Android.Runtime;
using AlriRo.TelmeZa.Tables;
using AlriRo.AppInfo;

namespace AlriRo.API
{
    /// <summary>
    /// Preserve keeps every member through linker trimming, so reflection-based deserialization can
    /// still set them.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class TenantAPIResponse
    {
        public int Id { get; set; }
        public string IconUrl { get; set; }
        public string FooterUrl { get; set; }
		public string SplashUrl { get; set; }
		public string Url { get; set; }
		public int DisplayOrder { get; set; }
        public string DisplayName { get; set; }
        public bool Hidden { get; set; }
        public string ShareContent { get; set; }
        public bool Disabled { get; set; }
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

        /// <summary>
        /// Builds a new Tenant on each call without changing this response. Null strings are copied
        /// as null, except FooterUrl, whose result depends on GetFixedFooterUrl.
        /// </summary>
        public Tenant ToTenant()
        {
            return new Tenant()
            {
                Id = Id,
                Name = DisplayName,
                IconUrl = IconUrl,
                FooterUrl = AppC.core.GetFixedFooterUrl(FooterUrl),
                SplashUrl = SplashUrl,
                Url = Url,
                DisplayOrder = DisplayOrder,
                Hidden = Hidden,
                ShareContent = ShareContent,              
                BranchUrl = BranchUrl,
                Description = Description,
                FacebookLink = FacebookLink,
                TwitterLink = TwitterLink,
                LinkedInLink = LinkedInLink,
                GooglePlus = GooglePlus,
                Phone = Phone,
                SupportEmail = SupportEmail,
                SupportSite = SupportSite,
                IonicTemplateId = IonicTemplateId
            };
        }
    }
}
