/*
 * Holds only string constants: bridge action names, keys for camera data, and a URI scheme name.
 * Callers refer to these shared values instead of repeating the literals.
 */
using Android.Runtime;

namespace AlriRo.Requests
{
    [Preserve(AllMembers = true)]
    internal class ANBridgeCmd
    {
        /// <summary>
        /// Action values are short lowercase words, and several differ from their constant names.
        /// For example, ACTION_NEWWINDOW is browse and ACTION_BROWSE is view, so look up the value,
        /// not the name.
        /// </summary>
        public const string ACTION_DB = "telmeza";
        public const string ACTION_CSHARP = "ansharp";
        public const string ACTION_APICALL = "anrequest";
        public const string ACTION_NEWWINDOW = "browse";
        public const string ACTION_BROWSE = "view";
        public const string ACTION_CAMERA = "camera";
        public const string ACTION_PUSHLOG = "pushlog";
        public const string ACTION_SHARE = "share";
        public const string ACTION_SMS = "sms";
        public const string ACTION_RATE = "rate";
        public const string ACTION_TENANT = "tenantlist";
        public const string ACTION_PUSHCATEGORY = "pushcat";
        public const string ACTION_FINDTENANT = "findtenant";
        public const string ACTION_IONICBROWSER = "ionic";
        public const string ACTION_BSIDE_WEB = "bsideweb";
        public const string ACTION_CLOSE = "close";
        public const string ACTION_ASIDE_WEB = "asideweb";
        public const string ACTION_FAVORITES = "favoriteapps";
        public const string ACTION_EXTERNALBROWSER = "externalbrowser";
        public const string ACTION_SETTINGS = "settings";

        //SSO
        public const string ACTION_EXTERNALAUTH = "externalauth";

        //Camera
        public const string CAMERA_EMAIL = "email";
        public const string CAMERA_MESSAGE = "message";
        public const string CAMERA_PROMPT = "prompt";
        public const string CAMERA_SUBJECT = "subject";

        /// <summary>
        /// Scheme name only, with no colon or slashes.
        /// </summary>
        public const string URI_SCHEME = "native";
    }
}
