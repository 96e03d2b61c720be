using System.ComponentModel;
using System.Xml.Serialization;

namespace AlriRo.AppInfo
{
    /// <summary>
    /// The type maps to the XML file named by DEFAULT_FILE_NAME. ANAPI also fills the same type
    /// from JSON, and Newtonsoft ignores these Xml attributes.
    /// </summary>
    [XmlRoot("AppInfo")]
    [XmlType("AppInfoRoot")]
    public class AppInfoXML
    {
        [XmlIgnore]
        public const string DEFAULT_FILE_NAME = "appinfo.xml";

        [XmlIgnore]
        public const string DEFAULT_SPLASH_NAME = "splash.png";

        #region appInfo 
        /// <value>
        /// The current appInfo version
        /// </value>
        [XmlAttribute("version"), DefaultValue(1)]
        public virtual int AppInfoVersion { get; set; }

        [XmlElement(DataType = "anyURI")]
        public virtual string WebUrl { get; set; }

        /// <summary>
        /// Read by IsLandscapeAllowed and IsPortraitAllowed, which match it exactly and by case.
        /// Only "auto", "landscape" and "portrait" take effect. Empty allows both orientations.
        /// </summary>
        [XmlElement(IsNullable = false), DefaultValue("auto")]
        public virtual string Orientation { get; set; }

        [XmlElement(IsNullable = false)]
        public virtual string UserAgent { get; set; }

        [DefaultValue(true)]
        public virtual bool MobileView { get; set; }

        [DefaultValue(true)]
        public virtual bool IsActive { get; set; }

        [DefaultValue(true)]
        public virtual bool EnableZoom { get; set; }

        public virtual bool EnableZoomUI { get; set; }

        public virtual string MemberEmail { get; set; }

        [XmlElement(IsNullable = false, DataType = "anyURI")]
        public virtual string SplashImgName { get; set; }

        /// <summary>
        /// With the positiveInteger data type, the string must hold digits when serialized.
        /// </summary>
        [XmlElement(IsNullable = false, DataType = "positiveInteger")]
        public virtual string GProjectNumber { get; set; }

        [XmlElement(IsNullable = false)]
        public virtual string AzureConnectionString { get; set; }

        [XmlElement(IsNullable = false, DataType = "anyURI")]
        public virtual string FooterBaseUri { get; set; }

        [XmlElement(IsNullable = false)]
        public virtual string AzureHubPath { get; set; }
        #endregion !appInfo!

        #region member
        public virtual int MemberId { get; set; }
        #endregion

        #region Google Analytics
        [XmlElement(IsNullable = false)]
        public virtual string GATrackingIDiOS { get; set; }
        [DefaultValue(false)]
        public virtual bool EnableGATrackingIDiOS { get; set; }

        [XmlElement(IsNullable = false)]
        public virtual string GATrackingIDAndroid { get; set; }
        [DefaultValue(false)]
        public virtual bool EnableGATrackingIDAndroid { get; set; }
        #endregion #Google Analytics Export#

        /// <summary>
        /// Used to help the native code deside which main Uris to open in safari rather than within the app
        /// This will only happed with the Main Uris. not sub links.
        /// </summary>
        [DefaultValue(false)]
        public virtual bool OpenInSafariApp { get; set; }

        /// <summary>
        /// Contains a list of site domains that are known to block framed content, preventing the app normal
        /// frames from opening it.  These domains will display as popups to enable the site pages to open in
        /// correct context.
        /// </summary>
        [XmlElement(IsNullable = false)]
        public virtual string[] WindowBehaviorExceptions { get; set; }

        #region wsCall DATA APP

        ///<summary>
        /// type of app used for extra features
        ///</summary>
        [XmlAttribute("appType")]
        public virtual int AppType { get; set; }

        [XmlAttribute("id")]       
        public virtual int AppId { get; set; }

        #endregion !wsCall DATA APP!

        #region isIonic
        public virtual bool IsIonic { get; set; }

        public virtual string IonicVersionFileUrl { get; set; }

        public virtual bool HasFeedback { get; set; }

        public virtual bool EnableTenantIonic { get; set; }

        public virtual bool ANTracking { get; set; }
        #endregion

        #region Multitenant
        [DefaultValue(true)]
        public virtual bool DisplayCustomTenantIcon { get; set; }

        [DefaultValue(true)]
        public virtual bool ShowChooseTenant { get; set; }

        public virtual string MultiTenantTitle { get; set; }

        [XmlElement(IsNullable = false)]
        public virtual string ChooseTenantAlias { get; set; }

        [XmlElement(IsNullable = false)]
        public virtual string MasterAppAlias { get; set; }

        [XmlElement(IsNullable = false)]
        public virtual string TenantHeaderAppAlias { get; set; }
        #endregion

        /// <summary>
        /// The current webActivity's version file value
        /// This is for syncing by version files server-side
        /// </summary>
        [DefaultValue("0")]
        public virtual string WebVersion { get; set; }

        /// <summary>
        /// The current webActivity's footer (BottomNavigation) spec source
        /// Use contants set in AlriRo::Footer::FooterType::XXXX
        /// </summary>
        public virtual string FooterType { get; set; }

        #region AppRating
        [DefaultValue(true)]
        public virtual bool IsLive { get; set; }

        [DefaultValue(true)]
        public virtual bool EnableRate { get; set; }

        [DefaultValue("")]
        public virtual string AndroidStoreUrl { get; set; }

        [DefaultValue("")]
        public virtual string AppleStoreUrl { get; set; }

        [DefaultValue("")]
        public virtual string SupportEmail { get; set; }

        [DefaultValue("")]
        public virtual string PhoneNumber { get; set; }

        [DefaultValue("")]
        public virtual string Name { get; set; }
        #endregion

        [XmlElement(IsNullable = false)]
        public string ShareContent { get; set; }

        #region Unknown Xml
        /// <summary>
        /// Keeps elements this class does not map, so a load-and-save round trip does not drop
        /// them.
        /// </summary>
        [XmlAnyElement]
        public object[] OtherElements { get; set; }
        #endregion

        #region NotSerializedData
        /// <summary>
        /// Null or whitespace allows both orientations. Any unknown value, such as "Landscape"
        /// written with a capital, allows neither.
        /// </summary>
        [XmlIgnore]
        public virtual bool IsLandscapeAllowed
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Orientation))
                {
                    return true;
                }

                return Orientation == "auto" || Orientation == "landscape";
            }
        }

        [XmlIgnore]
        public virtual bool IsPortraitAllowed
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Orientation))
                {
                    return true;
                }

                return Orientation == "auto" || Orientation == "portrait";
            }
        }
        #endregion

        /// <summary>
        /// The XmlSerializer needs a public parameterless constructor. It sets each DefaultValue,
        /// as the serializer leaves out a value equal to it on save.
        /// </summary>
        public AppInfoXML()
        {
            AppInfoVersion = 1;
            Orientation = "auto";
            MobileView = IsActive = EnableZoom = true;
            DisplayCustomTenantIcon = ShowChooseTenant = true;
            WebVersion = "0";
            IsLive = EnableRate = true;
            AndroidStoreUrl = AppleStoreUrl = SupportEmail = PhoneNumber = Name = "";
        }
    }
}
