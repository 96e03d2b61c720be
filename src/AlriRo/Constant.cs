/*
 * Holds the app's shared string values as compile-time constants. By their region labels they fall
 * into analytics names, two dialog titles, a folder and two XML file names, and preference names.
 * C# copies a const value into each caller when it compiles, so another assembly sees a changed
 * value only after it is rebuilt. Several constants hold the same text, so anything that receives
 * only the value cannot tell them apart.
 */
using System;
using System.Collections.Generic;

namespace AlriRo
{
    /// <summary>
    /// Declared with no access modifier, so the class is internal and only this assembly can read
    /// its members; every member is static, whether const or not.
    /// </summary>
    class Constant
    {
        #region analytics strings
        /// <summary>
        /// Several screen names repeat text found further down: GA_CHOOSEPREVIEW, GA_CAT_CP and
        /// GA_ACTION_CHOOSE are all "Choose Preview", and GA_PUSHLIST matches GA_ACTION_MSG as
        /// "Messages".
        /// </summary>
        public const string GA_CHOOSEPREVIEW = "Choose Preview";
        public const string GA_MAIN = "Main";
        public const string GA_SETTINGS = "Settings";
        public const string GA_DISABLED = "Disabled";
        public const string GA_PUSHLIST = "Messages";
        public const string GA_PUSH = "Push";
        public const string GA_FAVORITES = "Favorites";
        public const string GA_CUSTOM_SEARCH = "Custom Search";
        public const string GA_CUSTOM_SEARCH_TERM = "Custom Search Term";

        //Google Analytics Categories and Actions    
        public const string GA_CAT_CP = "Choose Preview";
        /// <summary>
        /// Category values are display text with spaces and capitals, so editing one changes the
        /// text wherever that constant is used.
        /// </summary>
        public const string GA_CAT_MAIN = "Main";
        public const string GA_CAT_FOOT = "Footer";
        public const string GA_CAT_SETTINGS = "Settings";
        public const string GA_CAT_PUSH = "Push";
        public const string GA_CAT_LANDPAGE = "Landing Page";
        public const string GA_CAT_FIRSTLOAD = "App Downloaded";
        public const string GA_SLIDE_NAV = "Burger Bar";
        public const string GA_IONIC = "Screen";
        public const string GA_IONICLICK = "IONIC-Click";
        /// <summary>
        /// GA_CAT_AHEADER and the next constant both hold "Header", while the A-Side and B-Side
        /// pair below have different values.
        /// </summary>
        public const string GA_CAT_AHEADER = "Header";
        public const string GA_CAT_BHEADER = "Header";
        public const string GA_CAT_ASIDE = "A-Side";
        public const string GA_CAT_BSIDE = "B-Side";
        public const string GA_CLOSE_HEADER = "Not Needed Header";
        public const string GA_CAT_DEV = "Dev";

        /// <summary>
        /// Action values start here; some repeat other groups' text, such as GA_ACTION_FAVORITE
        /// equal to GA_FAVORITES and GA_ACTION_CAM equal to GA_ACTION_CAM_CAM.
        /// </summary>
        public const string GA_ACTION_SUBMIT = "Submit";                  
        public const string GA_ACTION_DEMO = "Demo";
        public const string GA_ACTION_LOADED = "Page Load";     
        public const string GA_ACTION_APPLOAD = "First Load";
        public const string GA_ACTION_URL = "URL";  
        public const string GA_IONIC_URL = "Ionic Url";    
        public const string GA_ACTION_EXT = "External Web";
        public const string GA_ACTION_EXTBROWSER = "External Browser";
        public const string GA_ACTION_MAP = "Map";    
        public const string GA_ACTION_EMAIL = "Email";                          
        public const string GA_ACTION_MSG = "Messages";        
        public const string GA_ACTION_TEL = "Telephone";   
        public const string GA_ACTION_CAM = "Camera";   
        public const string GA_ACTION_APPSHARE = "AppShare";    
        public const string GA_ACTION_VIDEO = "Video View";         
        public const string GA_ACTION_UNKNOWN = "Unknown Action";    
        public const string GA_ACTION_UPAPP = "Update App";
        public const string GA_ACTION_UPCACHE = "Update Cache";                         
        public const string GA_ACTION_CLEAR = "Cache Cleared";           
        public const string GA_ACTION_CHOOSE = "Choose Preview";
        public const string GA_ACTION_FAVORITE = "Favorites";
        public const string GA_ACTION_TENANT = "Select";
        public const string GA_ACTION_SHARE = "Share";
        public const string GA_ACTION_DELETE = "Delete";
        public const string GA_ACTION_NOTIFIED = "Received"; //notification push earned
        public const string GA_ACTION_VIEWED = "View"; //notification downloaded and viewed by User 
        public const string GA_ACTION_GEOPUSH = "Geo Radius"; //notification oush sent by Geopush event
        /// <summary>
        /// This constant and the next hold the same text, as do the two subscribe constants below,
        /// so the value alone does not tell the master-tenant case from the tenant case.
        /// </summary>
        public const string GA_ACTION_MT_PUSHCAT_UNSUB = "Category Unsubscribed"; //unsubscribed from master tenant push category
        public const string GA_ACTION_PUSHCAT_UNSUB = "Category Unsubscribed"; //unsubscribed from tenant push category

        public const string GA_ACTION_MT_PUSHCAT_SUB = "Category Subscribed"; //subscribed to master tenant push category
        public const string GA_ACTION_PUSHCAT_SUB = "Category Subscribed"; //subscribed to tenant push category
        public const string GA_ACTION_CAM_SHARE = "Share";
        public const string GA_ACTION_CAM_SEND = "Send";
        public const string GA_ACTION_CAM_CAM = "Camera";
        public const string GA_ACTION_CAM_GAL = "Gallery";
        public const string GA_ACTION_FEEDBACK = "Feedback";
        public const string GA_RATE_APP = "Rate";
        public const string GA_WEBKIT_TOGGLE = "Webkit Toggled";
        public const string GA_EDIT_FAV = "Edit";
        public const string GA_REFRESH = "Refresh";
        public const string GA_SMS = "SMS";
        public const string GA_ADD_FAV = "Add";
        public const string GA_SEARCH_APP = "Search App";
        public const string GA_CACHE_TOGGLED = "Cache Toggled";
        public const string GA_SEARCH_TENANT = "Search Tenant";
        public const string GA_MASTERFLIP = "Flip to Customer";
        public const string GA_TENANTFLIP = "Flip to Corporate";
        public const string GA_PROFILE = "Profile";    
        /// <summary>
        /// GA_AHOME and GA_BHOME both hold "Home", and GA_LBL_HOME_LOAD below uses the same text.
        /// </summary>
        public const string GA_AHOME = "Home";
        public const string GA_BHOME = "Home";
        public const string GA_HELP = "Help";       
        public const string GA_DONE = "Done";               
        public const string GA_BURGER_BAR_OPEN = "Burger Bar Opened";
        public const string GA_BURGER_BAR_CLOSED = "Burger Bar Closed";
        public const string GA_ACTION_FINDTENANT = "Find Tenant";
        public const string GA_ACTION_WEB = "Web";
        public const string GA_ACTION_TENANTPICKER = "Tenant Picker";
        public const string GA_ACTION_LOGIN = "Login";
        public const string GA_ACTION_LOGOUT = "Logout";

        /// <summary>
        /// Each value here is a method-style name in PascalCase, such as "IsOnline", not display
        /// text with spaces.
        /// </summary>
        public const string GA_ANSHARP_GETAPPINFO = "GetAppInfo";
        public const string GA_ANSHARP_GETTENANTINFO = "GetTenantInfo";
        public const string GA_ANSHARP_GETMASTERINFO = "GetMasterInfo";
        public const string GA_ANSHARP_GETCUSTOMERTENANT = "GetCustomerTenant";
        public const string GA_ANSHARP_GETUCRRENTLOGGEDINEMAIL = "GetCurrentLoggedInEmail";
        public const string GA_ANSHARP_GETCURRENTLOGGEDINDETAILS = "GetCurrentLoggedInDetails";
        public const string GA_ANSHARP_ISONLINE = "IsOnline";
        public const string GA_ANSHARP_ISFLIPPED = "IsFlipped";
        public const string GA_ANSHARP_SHOWHIDENETWORK = "ShowHideNetwork";
        public const string GA_ANSHARP_HIDEFOOTERSETTINGS = "HideFooterSettings";
        public const string GA_ANSHARP_GETMEMBERTENANTLIST = "GetMemberTenantList";
        public const string GA_ANSHARP_GETFLIPPEDID = "GetFlippedID";
        public const string GA_ANSHARP_HOMESCREEN = "HomeScreen";

        //ACTION STRING Constants

        public const string GA_LBL_PREVIEW_DOWNLOAD = "Preview Download";
        public const string GA_LBL_HOME_LOAD = "Home";
        /// <summary>
        /// Holds the same text as TENANT_DOWNLOADED in the preference region, so a search for this
        /// value finds both.
        /// </summary>
        public const string GA_TENANT_DOWNLOADED = "Tenant Downloaded";

        // reporting fields //
        public const string GA_SESSIONS = "sessions";
        /// <summary>
        /// These two reporting field names are lowercase single words, unlike the capitalised
        /// display text elsewhere in the region.
        /// </summary>
        public const string GA_SCREENVIEWS = "screenviews";

        //push label and category
        public const string GA_LABEL_PUSHLIST = "List";
        public const string GA_LABEL_OPEN = "Open";
        public const string GA_PUSH_URL = "Link View";
        public const string GA_LABEL_CUSTOM = "Custom";

        //SHARE custom label
        public const string SHARE_LABEL = "share";

        //dialog strings
        public static string CHOOSE_TENANT_LABEL = "Choose Tenant";
        /// <summary>
        /// This and CHOOSE_TENANT_LABEL are static fields, not const, so they are read at run time,
        /// any code in the assembly can reassign them, and they are not copied into callers.
        /// </summary>
        public static string PUSHCAT_LABEL = "Push Categories";
        #endregion

        #region Android Intent Stuff
        /// <summary>
        /// The values are bare names with no separators, so a caller joins them into a path; for
        /// instance Path.Combine(DATA_FOLDER_NAME, APPINFO_XML) gives "data/appinfo.xml" on
        /// Android.
        /// </summary>
        public const string DATA_FOLDER_NAME = "data";
        public const string APPINFO_XML = "appinfo.xml";
        public const string BUILDINFO_XML = "buildinfo.xml";

        #endregion

        #region preference strings
        /// <summary>
        /// Names in this region contain spaces and mixed case; a lookup by string compares the
        /// exact text, so a changed value no longer matches anything stored under the old one.
        /// </summary>
        public const string PREF_CURRENT_TENANT = "current tenant";
        public const string CORPORATE_VIEW = "Corporate View";
        public const string CUSTOMER_VIEW = "Customer View";
        public const string CUSTOM_URL = "Custom Url";
        public const string TENANT_SPLASH_DOWNLOADED = "Tenant Splash Downloaded";
        public const string PREF_IONIC_TENANT_ID = "Ionic Tenant ID";
        public const string PUSH_LOG_COUNT = "Push Log Count";
        public const string FAVORITE_TENANTS = "Favorite Tenants";
        public const string ROLL_UP = "Roll Up";
        public const string FCM_TOKEN = "FCM Token";
        public const string IONIC_ID = "IonicId";
        public const string IONIC_RESOURCE_URL = "Ionic Resource Url";
        public const string IONIC_CLEAR = "Ionic Clear";
        public const string TENANT_DOWNLOADED = "Tenant Downloaded";
        /// <summary>
        /// The two platform names use different case styles, "Android" against "IOS", so an exact
        /// comparison with "iOS" would not match.
        /// </summary>
        public const string ANDROID = "Android";
        public const string IOS = "IOS";
        /// <summary>
        /// Holds the same text, "First Load", as GA_ACTION_APPLOAD in the analytics region.
        /// </summary>
        public const string FIRST_TIME_LOADED = "First Load";
        public const string TENANT_ID = "Id";
        #endregion
    }
}
