/*
 * Connects the web pages hosted in this app's WebView to native Android features. The handler is
 * built for either the main activity or the settings screen, and keeps only a weak reference to
 * it. Pages reach it in two ways. They call base-class overrides such as Share, Mail or View, and
 * each of these fires an Android intent. They also send the "ansharp" event that RegisterFeatures
 * sets up, which decodes a JSON request and dispatches it by action. Answers go back through
 * SharpCallback, which runs a named JavaScript function in CurrentWebView. Shared state lives in
 * PersistentLayer keys such as "flip", "current tenant", "Favorite Tenants", "Push Log Count" and
 * "authprocess", which several actions write and others read.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq.Expressions;
using System.Collections.Specialized;

using Android;

using Android.OS;
using Android.Net;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using AndroidX.Browser.CustomTabs;
using AndroidX.Core.App;

using Android.Webkit;
using Android.Widget;
using Firebase.Iid;


using Plugin.Badge;

using Sybebex.Push;
using Sybebex.Activities;

using AlriRo;
using AlriRo.API;
using AlriRo.Footer;
using AlriRo.AppInfo;


using AlriRo.TelmeZa;
using AlriRo.TelmeZa.Tables;

using AlriRo.Requests;
using AlriRo.PeristentLayer;

using Debug = System.Diagnostics.Debug;

namespace Sybebex.Plumbing
{
    /// <summary>
    /// Intents are started from Application.Context rather than an activity, so nearly every launch
    /// adds ActivityFlags.NewTask, which Android requires when starting an activity from a
    /// non-activity context.
    /// </summary>
    public class DroidFeatureHandler : ANBridge
    {
        #region Define

        const string TAG = "DroidFeatureHandler";

        /// <summary>
        /// Weak references let the handler outlive its activity without keeping it in memory; only
        /// one of the two is set, depending on which constructor ran.
        /// </summary>
        WeakReference<MainActivity> _mcontext;
        WeakReference<SettingsWeb> _scontext;

        /// <summary>
        /// Yields null when the handler was built for SettingsWeb or the activity has been
        /// collected, so most callers test it before use.
        /// </summary>
        MainActivity Main
        {
                get { return _mcontext != null && _mcontext.TryGetTarget(out var t) ? t : null; }
        }

        SettingsWeb Settings
        {
            get { return _scontext != null && _scontext.TryGetTarget(out var t) ? t : null; }
        }

        /// <summary>
        /// Replaced with a new instance on every OpenCustomTabsIntent call.
        /// </summary>
        CustomTabsActivityManager manager;

        public EventHandler ShowHideNetworkMessage;

        /// <summary>
        /// RegisterFeatures runs before the weak reference is stored; this works because the
        /// registered handler reads Main only when an event arrives.
        /// </summary>
        public DroidFeatureHandler(MainActivity activity, string jwt, string dbPath) : base(jwt, dbPath)
        {
            RegisterFeatures();
            _mcontext = new WeakReference<MainActivity>(activity);
        }

        public DroidFeatureHandler(SettingsWeb activity, string jwt, string dbPath) : base(jwt, dbPath)
        {
            RegisterFeatures();
            _scontext = new WeakReference<SettingsWeb>(activity);
        }

        /// <summary>
        /// Every script injection targets this view, so the owner must assign it before any
        /// callback or push display can reach the page.
        /// </summary>
        public WebView CurrentWebView { get; set; }

        #endregion Define

        #region Utility

        /// <summary>
        /// Any status below 400, such as 200 or 304, picks onSuccess; 400 and above, such as 404 or
        /// 500, picks onError.
        /// </summary>
        internal override void ExecCallback(HttpStatusCode status, string onSuccess, string onError, string result)
        {
            string callback = (int)status < 400 ? onSuccess : onError;
            SharpCallback(callback, result);
        }

        /// <summary>
        /// A null or blank result becomes an empty string. The callback name is trimmed and
        /// checked, and the result is passed as a JSON string literal. For example, callback
        /// "app.done" with result a"b produces javascript:app.done("a\"b"). Exceptions are logged
        /// and reported, never rethrown.
        /// </summary>
        internal override void SharpCallback(string callback, string result)
        {
            try
            {
                if (String.IsNullOrWhiteSpace(result))
                {
                    result = String.Empty;
                }
                // A null callback stays null here, so IsCallbackName rejects it and nothing runs.
                var name = callback == null ? null : callback.Trim();
                if (!IsCallbackName(name))
                {
                    TraceLog.Warn(TAG, "SharpCallback called with an invalid callback name");
                    return;
                }
                // Serializing a string gives a quoted, escaped literal, so the result cannot end
                // the argument early or inject extra statements.
                var literal = Newtonsoft.Json.JsonConvert.SerializeObject(result);
                var javascript = "javascript:" + name + "(" + literal + ")";
               
                    // Older releases run script through a javascript: URL. Newer ones use
                    // EvaluateJavascript with no result callback, where the leading "javascript:"
                    // is read as a JavaScript statement label, so the call still executes.
                    if (Build.VERSION.SdkInt < BuildVersionCodes.Kitkat)
                    {
                        CurrentWebView.LoadUrl(javascript);
                    }
                    else
                    {
                        CurrentWebView.EvaluateJavascript(javascript, null);
                    }
                
               
            }
            catch (Exception ex)
            {
                TraceLog.Unexpected(TAG, ex, "SharpCallback");
                AppC.Analytics.SendError<DroidFeatureHandler>(ErrorBuilder.New(ex), "SharpCallback");
            }
        }


        /// <summary>
        /// Serializes the push payload with camelCase names and escapes it for a single-quoted
        /// JavaScript literal. It stores the payload in sessionStorage under "pushData" and then
        /// passes the same text to window.pushModal.show.
        /// </summary>
        public void ViewPushNotification(PushData data,bool navigate)
        {
            try
            {
                var s = CamelCaser(data);
                // Backslashes must be doubled before quotes are escaped; in the other order, the
                // backslash added before each quote would be doubled too. Example: it's becomes
                // it\'s.
                s = s.Replace("\\", "\\\\").Replace("'", "\\'");
                string javascript = "sessionStorage.setItem('pushData', '" + s + "')";
                string openModal = "window.pushModal.show('"+s+"')";


                if (Build.VERSION.SdkInt < BuildVersionCodes.Kitkat)
                {
                    CurrentWebView.LoadUrl(javascript);
                    CurrentWebView.LoadUrl(openModal);
                }
                else
                {
                    CurrentWebView.EvaluateJavascript(javascript,null);
                    CurrentWebView.EvaluateJavascript(openModal, null);
                }


            }
            catch (Exception ex)
            {
                TraceLog.Unexpected(TAG, ex, "SharpCallback");
                AppC.Analytics.SendError<DroidFeatureHandler>(ErrorBuilder.New(ex), "ViewPushNotification");
            }
        }

        /// <summary>
        /// Sets "flip" to true, which later makes Map and View open BSideWeb instead of ASideWeb,
        /// then asks the main activity to animate if it is alive.
        /// </summary>
        internal override void PushLog()
        {
            var p = PersistentLayer.Instance.Edit();
            p.PutBool("flip", true);
            p.Commit();
            Main?.FlipAnim();
        }

        /// <summary>
        /// Builds the share text. First it drops the last space-separated word of the app's
        /// ShareContent, so "Get it here X" gives "Get it here ". With a tenant, it then composes a
        /// welcome line from the app name, tenant name, tenant id, that text and the tenant's
        /// BranchUrl; without one, it uses the core ShareContent. A null result shows a toast
        /// instead of the chooser.
        /// </summary>
        internal override async void Share()
        {
            AppC.Analytics.SendEvent("IONIC-Click", "AppShare");
            string serial = Build.Serial;
            ANTrackingAPI.RegisterANTrackingEvent("AppShare", "Android",serial, "Footer", "AppShare", "none");

            string appName = GetAppName();

            var longShareLink = AppC.core.CurrentAppInfo.ShareContent;

            var urlBits = longShareLink.Split(' ');
            var shareMessage = string.Empty;

            // The bound stops one short of the last element. A single-word or empty ShareContent
            // therefore leaves shareMessage empty.
            for (var s = 0; s < urlBits.Length - 1; s++)
            {
                shareMessage += urlBits[s] + " ";
            }

            var newShareLink = "";
            var currentTenant = AppC.tenUtil.CurrentTenant;

            if (currentTenant == null)
            {
                // A tenant is fetched only when none is cached. The id comes from "Ionic Tenant
                // ID", which registerForPush stores, and defaults to 0.
                currentTenant = await ANAPI.FetchTenantAsync(AppC.core.CurrentAppInfo.AppId, PersistentLayer.Instance.GetInt("Ionic Tenant ID", 0));
            }

            if (currentTenant != null)
            {

                newShareLink = $"Welcome to the {appName}, {currentTenant.Name}. App ID# {currentTenant.Id}. {shareMessage} {currentTenant.BranchUrl}";
            }
            else
            {
                newShareLink = AppC.core.ShareContent;
            }

            if (newShareLink == null)
            {
                TraceLog.Warn(TAG, "Share button pressed but no content available to share");
                Toast.MakeText(Application.Context, Application.Context.GetString(Resource.String.no_content_to_share), ToastLength.Short).Show();
                return;
            }

            var sendIntent = new Intent(Intent.ActionSend);
            sendIntent.SetType("text/plain");
            sendIntent.PutExtra(Intent.ExtraText, newShareLink);
            var shareIntent = Intent.CreateChooser(sendIntent, "Share App");

            shareIntent.SetFlags(ActivityFlags.NewTask);

            Application.Context.StartActivity(shareIntent);
        }

        /// <summary>
        /// The value is parsed as a URI and opened with ACTION_VIEW. If starting from the
        /// application context throws, the launch is retried from the main activity when it is
        /// alive; otherwise a toast is shown.
        /// </summary>
        internal override void Phone(string value)
        {
            var uri = Android.Net.Uri.Parse(value);
            var phoneIntent = new Intent(Intent.ActionView, uri);

            try
            {
                phoneIntent.SetFlags(ActivityFlags.NewTask);
                Application.Context.StartActivity(phoneIntent);
            }
            catch (Exception ex)
            {
                TraceLog.Unexpected(TAG, ex, "Phone");
                if (Main != null)
                {
                    Main.StartActivity(phoneIntent);
                }
                else
                {
                    Toast.MakeText(Application.Context, Application.Context.GetString(Resource.String.cant_phone_cleaned), ToastLength.Short).Show();
                }
            }
            
        }

        /// <summary>
        /// Strips "mailto:" and splits at the first '?': the address comes before it and the query
        /// after it. For example, "mailto:someone?subject=Hi&amp;body=Yo" gives recipient "someone"
        /// and query "?subject=Hi&amp;body=Yo", which is read for subject and body. Without a
        /// query, only the recipient is set.
        /// </summary>
        internal override void Mail(string value)
        {
            Intent emailIntent = new Intent(Intent.ActionSend);
            try
            {
                value = value.Replace("mailto:", "");
                var index = value.IndexOf('?');
                if (index != -1)
                {
                    var data = value.Substring(value.IndexOf('?'));
                    var to = value.Substring(0, value.IndexOf('?'));
                    
                    NameValueCollection qscoll = System.Web.HttpUtility.ParseQueryString(data);
                    var subject = qscoll["subject"];
                    var body = qscoll["body"];

                    emailIntent.PutExtra(Intent.ExtraEmail, new string[] { to })
                       .PutExtra(Intent.ExtraSubject, subject)
                       .PutExtra(Intent.ExtraText, body)
                       .SetType("application/octet-stream");

                }
                else
                {
                    // Without a query, the intent uses message/rfc822; the branch with a query
                    // uses application/octet-stream.
                    emailIntent.PutExtra(Intent.ExtraEmail, new string[] {value}).SetType("message/rfc822");
                }

                emailIntent.SetFlags(ActivityFlags.NewTask);

                Application.Context.StartActivity(emailIntent);

            }
            catch (Exception ex)
            {

                // The first failure is retried from the main activity when one is alive. Logging,
                // error reporting and the toast happen only when there is no main activity.
                if (Main != null)
                {
                    Main.StartActivity(emailIntent);
                }
                else
                {
                    TraceLog.Unexpected(TAG, ex, "Mail");
                    AppC.Analytics.SendError<DroidFeatureHandler>(ErrorBuilder.New(ex), "Mail");
                    Toast.MakeText(Application.Context, Application.Context.GetString(Resource.String.something_went_wrong_email_not_sent), ToastLength.Long).Show();
                }
            }
        }

        /// <summary>
        /// Removes the first "map:".Length characters without checking the prefix and appends the
        /// rest to a Google Maps place path. For example, "map:Main St" opens the place "Main St".
        /// The page opens in BSideWeb when "flip" is set, otherwise in ASideWeb.
        /// </summary>
        internal override void Map(string value)
        {
            var switcher = PersistentLayer.Instance.GetBool("flip", false) ? typeof(BSideWeb) : typeof(ASideWeb);
            var intent = new Intent(Application.Context, switcher).PutExtra("url", "https://www.google.com/maps/place/" + value.Substring("map:".Length));
            intent.AddFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);
        }

        /// <summary>
        /// The message comes from the current tenant and ShareContent, or from ShareContent alone,
        /// and is sent as the sms_body extra. The "smsto:" URI has no recipient, so the user picks
        /// one in the messaging app.
        /// </summary>
        internal override void SMS(string value)
        {
            try
            {
                var uri = Android.Net.Uri.Parse("smsto:");
                var currentTenant = AppC.tenUtil.CurrentTenant;
                string shareMessage = string.Empty;

                if (currentTenant != null)
                {
                    shareMessage = $"Welcome to the {GetAppName()}, {currentTenant.Name}. App ID# {currentTenant.Id}. {AppC.core.ShareContent}";
                }
                else
                {
                    shareMessage = AppC.core.ShareContent;
                }

                if (shareMessage == null)
                {
                    TraceLog.Warn(TAG, "Share button pressed but no content available to share");
                    Toast.MakeText(Application.Context, Application.Context.GetString(Resource.String.no_content_to_share), ToastLength.Short).Show();
                    return;
                }

                var smsIntent = new Intent(Intent.ActionSendto, uri).PutExtra("sms_body", shareMessage);
                smsIntent.SetFlags(ActivityFlags.NewTask);
                Application.Context.StartActivity(smsIntent);

            }
            catch (Exception ex)
            {
                TraceLog.Unexpected(TAG, ex, "SMS");
                AppC.Analytics.SendError<DroidFeatureHandler>(ErrorBuilder.New(ex), "SMS");
                Toast.MakeText(Application.Context, Application.Context.GetString(Resource.String.sms_not_sent), ToastLength.Long).Show();
            }
        }


        /// <summary>
        /// Opens the store URL from the current app info. NoHistory, NewDocument and MultipleTask
        /// make the store open as its own task or document, kept out of this app's back stack. Only
        /// ActivityNotFoundException is caught; it is logged and reported.
        /// </summary>
        internal override void Rate(string value)
        {
            var uri = Android.Net.Uri.Parse(AppC.core.CurrentAppInfo.AndroidStoreUrl);
            Intent intent = new Intent(Intent.ActionView, uri);
            intent.AddFlags(ActivityFlags.NoHistory |
               ActivityFlags.NewDocument |
               ActivityFlags.MultipleTask |
               ActivityFlags.NewTask);

            try
            {
                Application.Context.StartActivity(intent);
            }
            catch (ActivityNotFoundException ex)
            {
                TraceLog.Unexpected(TAG, ex, "Rate");
                AppC.Analytics.SendError<DroidFeatureHandler>(ErrorBuilder.New(ex), "Rate");
            }
        }
        /// <summary>
        /// Handles three cases. Values starting with "native:ansharp" are ignored here. Other
        /// "native:" values are parsed by FooterNativeUri, and its Data is opened. Anything else is
        /// opened as given. In both opening cases, the "flip" flag picks BSideWeb over ASideWeb.
        /// </summary>
        internal override void View(string value)
        {

            // This test must come before the general "native:" test, because these values also
            // start with "native:".
            if (value.StartsWith("native:ansharp"))
            {
                return;
            }

            if (value.StartsWith("native:"))
            {
                var nativeUri = FooterNativeUri.Parse(value);

                if (!PersistentLayer.Instance.GetBool("flip", false))
                {
                    var intentWeb = new Intent(Application.Context, typeof(ASideWeb));
                    intentWeb.PutExtra("url", nativeUri.Data);
                    intentWeb.SetFlags(ActivityFlags.NewTask);
                    Application.Context.StartActivity(intentWeb);
                }
                else
                {
                    var intentWeb = new Intent(Application.Context, typeof(BSideWeb));
                    intentWeb.PutExtra("url", nativeUri.Data);
                    intentWeb.SetFlags(ActivityFlags.NewTask);
                    Application.Context.StartActivity(intentWeb);
                }

                return;
            }

            if (!PersistentLayer.Instance.GetBool("flip", false))
            {
                var intentWeb = new Intent(Application.Context, typeof(ASideWeb));
                intentWeb.PutExtra("url", value);
                intentWeb.SetFlags(ActivityFlags.NewTask);
                Application.Context.StartActivity(intentWeb);
            }
            else
            {
                var intentWeb = new Intent(Application.Context, typeof(BSideWeb));
                intentWeb.PutExtra("url", value);
                intentWeb.SetFlags(ActivityFlags.NewTask);
                Application.Context.StartActivity(intentWeb);
            }
           
        }

        internal override void Browse(string value)
        {
            OpenCustomTabsIntent(value);
        }

        /// <summary>
        /// This override does nothing on this platform.
        /// </summary>
        internal override void ChooseTenant()
        {
        }

        /// <summary>
        /// This override does nothing on this platform.
        /// </summary>
        internal override void PushCategories()
        {
        }

        /// <summary>
        /// This override does nothing on this platform.
        /// </summary>
        internal override void SharedApps()
        {
        }

        internal override void LoadBSideWeb()
        {
            Application.Context.StartActivity(new Intent(Application.Context, typeof(BSideWeb)).AddFlags(ActivityFlags.NewTask));
        }

        internal override void LoadASideWeb()
        {
            Application.Context.StartActivity(new Intent(Application.Context, typeof(ASideWeb)).AddFlags(ActivityFlags.NewTask));
        }

        internal override void LoadSettings()
        {
            Application.Context.StartActivity(new Intent(Application.Context, typeof(SettingsWeb)).AddFlags(ActivityFlags.NewTask));
        }

        /// <summary>
        /// Requires a handler built with the SettingsWeb constructor, because Settings is null
        /// otherwise.
        /// </summary>
        internal override void CloseActivity()
        {
            Settings.Finish();
        }

        internal override void LoadExternalBrowser(string value)
        {
            try
            {
                var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(value));
                intent.AddFlags(ActivityFlags.NewTask);
                Application.Context.StartActivity(intent);
            }
            catch (ActivityNotFoundException ex)
            {
                TraceLog.Unexpected(TAG, ex, "LoadExternalBrowser");

                if (!value.StartsWith("http"))
                {
                    value = "http://" + value;
                }

                var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(value));
                intent.AddFlags(ActivityFlags.NewTask);
                Application.Context.StartActivity(intent);
                AppC.Analytics.SendError<DroidFeatureHandler>(ErrorBuilder.New(ex), "LoadExternalBrowser");
            }
        }

        internal override void ExternalAuth(string value)
        {
            AuthExternal(value);
        }

        #endregion Utility

        #region Android sharp commands

        /// <summary>
        /// Registers the single "ansharp" event. Its payload is URL-decoded and deserialized into
        /// an action, data and callback name, and the action is matched without regard to case.
        /// Unknown actions fall through silently. The handler always returns null, so any answer
        /// reaches the page only through SharpCallback.
        /// </summary>
        public void RegisterFeatures()
        {
            AddEvent("ansharp", o =>
            {
                var s = o.ToString();
                s = System.Web.HttpUtility.UrlDecode(s);
                var request = Newtonsoft.Json.JsonConvert.DeserializeObject<ANSharpRequest>(s);

                // Lowercasing lets "PushCount" and "pushcount" reach the same case.
                switch (request.Action.ToLower())
                {
                    case "azureregistration":
                        // This returns a Task that is not awaited, so the switch moves on before
                        // registration finishes; bsideflip below behaves the same way.
                        registerForPush(request.Data);
                        break;
                    case "asideflip":
                        FlipToMaster();
                        break;
                    case "bsideflip":
                        FlipToTenant(request.Data, request.Callback);
                        break;
                    case "pushupdate":
                        UpdateBadge();
                        break;
                    case "pushcount":
                        var anPersistentLayer = AlriRo.PeristentLayer.PersistentLayer.Instance;
                        // Sends the stored count as a decimal string, or "0" when none is stored;
                        // UpdateBadge resets it.
                        var logCount = anPersistentLayer.GetInt("Push Log Count", 0);

                        SharpCallback(request.Callback, $"{logCount}");
                        break;
                    case "checkpushaccess":
                        NotificationManagerCompat nc = NotificationManagerCompat.From(Application.Context);
                        // Replies "1" when notifications are enabled for the app, otherwise "0".
                        if (nc.AreNotificationsEnabled())
                        {
                            SharpCallback(request.Callback, "1");
                        }
                        else
                        {
                            SharpCallback(request.Callback, "0");
                        }
                        break;
                    case "trackclick":
                        AppC.Analytics.SendEvent("IONIC-Click", request.Data);
                        ANTrackingAPI.RegisterANTrackingEvent("event_click", "Android", Build.Serial, request.Data, "none", "none");
                        break;
                    case "trackurl":
                        AppC.Analytics.SendUrl(request.Data);
                        ANTrackingAPI.RegisterANTrackingEvent("screenviews", "Android", Build.Serial, request.Data, "none", "none");
                        break;
                    case "trackscreen":
                        AppC.Analytics.SendScreenView(request.Data);
                        ANTrackingAPI.RegisterANTrackingEvent("screenviews", "Android", Build.Serial, request.Data, "none", "none");
                        break;
                    case "trackcustom":
                        // Data has the form "category:value". For example, "menu:open" sends
                        // ("menu", "open"), and with extra colons, as in "a:b:c", only "a" and "b"
                        // are sent.
                        var track = request.Data.Split(':');
                        AppC.Analytics.SendCustom(track[0], track[1]);
                        break;
                    case "trackcustom2":
                        AppC.Analytics.SendCustom2(request.Data);
                        break;
                    case "favoriteapps":
                        FavoriteApps(request.Callback);
                        break;
                    case "deletefavorite":
                        DeleteFavorite(request.Data, request.Callback);
                        break;
                    case "currenttenant":
                        CurrentTenant(request.Callback);
                        break;
                    case "contentshare":
                        ContentShare(request.Data);
                        break;
                    case "componentinstalled":
                        ActivitiesAreInstalled(request.Data, request.Callback);
                        break;
                    case "about":
                        About(request.Callback);
                        break;
                    case "language":
                        GetLanguage(request.Callback);
                        break;
                    case "showhidenetwork":
                        ShowHideNetwork();
                        break;
                    case "authexternal":
                        AuthExternal(request.Data);
                        break;
                    case "changeionicresourceurl":
                        // Stores the new resource URL and raises the "Ionic Clear" flag, using two
                        // separate edits that are each committed.
                        PersistentLayer.Instance.Edit().PutString("Ionic Resource Url", request.Data).Commit();
                        PersistentLayer.Instance.Edit().PutBool("Ionic Clear", true).Commit();
                        break;
                    case "switchcustomurl":
                        FlipToCustomUrl(request.Data);
                        break;
                    case "deletecustomurl":
                        var prefs = PersistentLayer.Instance.Edit();
                        prefs.RemoveKey("Custom Url");
                        prefs.Commit();
                        break;
                    case "settings":
                        ShowSettings();
                        break;
                    case "getionicurl":
                        // Builds a file URL to index.html under the app's personal folder, with
                        // the MasterDashboard route in the fragment.
                        var externalStore = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                        SharpCallback(request.Callback, "file://" + externalStore + "/zalvemex/live/index.html#/MasterDashboard");
                        break;
                    case "gotoionic":
                        // Removing "authprocess" lets AuthExternal open a new view again, before
                        // the data is handed to the main activity.
                        var authRemoval = PersistentLayer.Instance.Edit();
                        authRemoval.RemoveKey("authprocess");
                        authRemoval.Commit();
                        Main.PassValueToMain(request.Data);
                        break;
                    case "persistadd":
                        // Splits at the first '|' only, so the value may itself contain '|'. For
                        // example, "theme|dark|x" stores "dark|x" under "an-theme". The "an-"
                        // prefix is shared by persistget and persistremove.
                        var splitter = request.Data.Split(new[] { '|' }, 2);
                        var addition = PersistentLayer.Instance.Edit();
                        addition.PutString($"an-{splitter[0]}", splitter[1]);
                        addition.Commit();
                        break;
                    case "persistget":
                        // A missing key gives null, which SharpCallback turns into an empty
                        // string.
                        var text = AlriRo.PeristentLayer.PersistentLayer.Instance.GetString($"an-{request.Data}", null);
                        SharpCallback(request.Callback, text);
                        break;
                    case "persistremove":
                        var removal = PersistentLayer.Instance.Edit();
                        removal.RemoveKey($"an-{request.Data}");
                        removal.Commit();
                        break;
                    case "clearnativeskip":
                        var clear = AlriRo.PeristentLayer.PersistentLayer.Instance.Edit();
                        clear.RemoveKey($"skipNative");
                        clear.Commit(); 
                        break;
                    case "clearallcookies":
                        CookieManager cookieManager = CookieManager.Instance;
                        cookieManager.RemoveAllCookie();
                        break;
                }
                return null;
            });
        }
        /// <summary>
        /// Opens the system's application-details settings page for this package. On failure, it
        /// retries from the main activity when one exists.
        /// </summary>
        public void ShowSettings()
        {
            var intent = new Intent("android.settings.APPLICATION_DETAILS_SETTINGS", Android.Net.Uri.Parse("package:" + Application.Context.PackageName));

            try
            {
                intent.SetFlags(ActivityFlags.NewTask);
                Application.Context.StartActivity(intent);
            }

            catch (Exception ex)
            {
                TraceLog.Unexpected(TAG, ex, "Phone");
                if (Main != null)
                {
                    Main.StartActivity(intent);
                }
            }
        }


        /// <summary>
        /// Data is a comma-separated list of push tags. A tag such as "tenant_42" also stores 42 as
        /// "Ionic Tenant ID", which Share reads later. The full list, tenant tag included, goes to
        /// Azure registration; a non-numeric tenant suffix makes Convert.ToInt32 throw.
        /// </summary>
        async Task registerForPush(string data)
        {
            var splitter = data.Split(',');

            foreach (var l in splitter)
            {
                TraceLog.Verbose(TAG, "Registering for push with id " + l);

                if (l.StartsWith("tenant_"))
                {
                    var externId = l.Replace("tenant_", "");
                    PersistentLayer.Instance.Edit().PutInt("Ionic Tenant ID", Convert.ToInt32(externId)).Commit();
                }
            }

            await FcmAzure.RegisterAzureAsync(Application.Context, splitter);
        }

        /// <summary>
        /// Clears the launcher badge and resets the count that the pushcount action reports.
        /// </summary>
        void UpdateBadge()
        {
            CrossBadge.Current.ClearBadge();
            PersistentLayer.Instance.Edit().PutInt("Push Log Count", 0).Commit();
        }

        /// <summary>
        /// Removing "current tenant" returns the app to its master side. The main activity animates
        /// if it is alive. From settings, MainActivity is started with ClearTop and a
        /// "settingsFlip" extra, so an existing instance comes forward and activities above it are
        /// closed.
        /// </summary>
        void FlipToMaster()
        {
            PersistentLayer.Instance.Edit().RemoveKey("current tenant").Commit();

            if (Main != null)
            {
                Main.FlipAnim();
            }
            else if (Settings != null)
            {
                var intent = new Intent(Application.Context, typeof(MainActivity));
                intent.PutExtra("settingsFlip",true);
                intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);
                Application.Context.StartActivity(intent);
            }
        }

        /// <summary>
        /// Stores the URL under "Custom Url", which deletecustomurl removes, and opens it in
        /// ASideWeb.
        /// </summary>
        void FlipToCustomUrl(string url)
        {
            PersistentLayer.Instance.Edit().PutString("Custom Url",url).Commit();

            var intent = new Intent(Application.Context, typeof(ASideWeb));
            intent.PutExtra("url",url);
            intent.AddFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);
        }


        #endregion Android sharp commands

        #region Activities

        /// <summary>
        /// Data may be JSON describing the share or plain text. Text that fails to deserialize, or
        /// JSON null, is shared as plain text through a chooser. Otherwise the type, text and image
        /// stream are set. If a component is named and a matching installed activity is found, the
        /// intent goes straight to it; if not, the chooser is shown.
        /// </summary>
        public void ContentShare(string data)
        {
            AppC.Analytics.SendEvent("Screen", "Gallery", "share");
            var intent = new Intent(Intent.ActionSend);
            ANSSharpRequestData request = null;

            try
            {
                request = Newtonsoft.Json.JsonConvert.DeserializeObject<ANSSharpRequestData>(data);
            }
            catch (Exception)
            {
                // not json
            }

            if (request == null)
            {

                intent.SetType("text/plain");
                intent.PutExtra(Intent.ExtraText, data);
                var shareIntent = Intent.CreateChooser(intent, "Share App");
                shareIntent.AddFlags(ActivityFlags.NewTask);
                Application.Context.StartActivity(shareIntent);
                return;


            }
            intent.SetType(request.Type);

            if (!string.IsNullOrWhiteSpace(request.Text))
            {
                intent.PutExtra(Intent.ExtraText, request.Text);
            }

            if (!String.IsNullOrWhiteSpace(request.ImageUri))
            {
                intent.PutExtra(Intent.ExtraStream, Android.Net.Uri.Parse(request.ImageUri));
            }

            // Lowercasing here matches GetInstalledActivity, which compares against lowercased
            // package and class names.
            request.Component = request.Component?.ToLower();
            request.ComponentActivity = request.ComponentActivity?.ToLower();

            ActivityInfo installed = null;

            if (!String.IsNullOrWhiteSpace(request.Component))
            {
                installed = GetInstalledActivity(intent, request.Component, request.ComponentActivity);
            }

            if (installed != null)
            {
                intent.SetComponent(new ComponentName(installed.PackageName, installed.Name));
                intent.SetPackage(installed.PackageName);
                intent.AddFlags(ActivityFlags.NewTask);
                Application.Context.StartActivity(intent);
            }
            else
            {
                intent.AddFlags(ActivityFlags.NewTask);
                Application.Context.StartActivity(Intent.CreateChooser(intent, "Share App").AddFlags(ActivityFlags.NewTask));
            }
        }

        /// <summary>
        /// Returns the first activity that resolves the intent and whose lowercased package name
        /// contains component. When componentActivity is given, the activity's lowercased class
        /// name must contain it too. Matching is by substring, so "mail" matches any package name
        /// containing "mail". Callers must pass lowercased strings. Returns null when nothing
        /// matches.
        /// </summary>
        private ActivityInfo GetInstalledActivity(Intent shareIntent, string component, string componentActivity)
        {
            var pm = Application.Context.PackageManager;

            try
            {
                IList<ResolveInfo> availableApps = pm.QueryIntentActivities(shareIntent, 0);

                for (int i = 0; i < availableApps.Count; i++)
                {
                    var ri = availableApps[i];
                    var packageName = ri.ActivityInfo.PackageName;

                    if (packageName.ToLower().Contains(component))
                    {
                        if (String.IsNullOrWhiteSpace(componentActivity) || ri.ActivityInfo.Name.ToLower().Contains(componentActivity))
                        {
                            return ri.ActivityInfo;
                        }
                    }
                }

                return null;
            }
            catch (PackageManager.NameNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// Data is a JSON array of component descriptions. Each is tested against an intent that
        /// carries only its MIME type. The reply is a JSON array echoing each component and
        /// activity in their original case, with an Exists flag.
        /// </summary>
        public void ActivitiesAreInstalled(string data, string callback)
        {
            var responses = new List<ANSharpRequestDataResponse>();
            var objects = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ANSSharpRequestData>>(data);

            foreach (ANSSharpRequestData request in objects)
            {
                var intent = new Intent();
                intent.SetType(request.Type);
                var installed = GetInstalledActivity(intent, request.Component.ToLower(), request.ComponentActivity?.ToLower());
                var exists = installed != null;

                var response = new ANSharpRequestDataResponse();
                response.Component = request.Component;
                response.ComponentActivity = request.ComponentActivity;
                response.Exists = exists;
                responses.Add(response);
            }

            SharpCallback(callback, Newtonsoft.Json.JsonConvert.SerializeObject(responses));
        }

        /// <summary>
        /// "Favorite Tenants" holds ids each followed by a comma, as in "3,7,12,". A comma is
        /// prepended so the first id can match too. Deleting 7 turns ",3,7,12," into ",3,12,", and
        /// Substring(1) leaves "3,12,". The reply is the same fixed text whether or not the id was
        /// present.
        /// </summary>
        void DeleteFavorite(string data, string callback)
        {
            var current = PersistentLayer.Instance.GetString("Favorite Tenants", string.Empty);
            current = ("," + current).Replace("," + data + ",", ",").Substring(1);
            PersistentLayer.Instance.Edit().PutString("Favorite Tenants", current).Commit();
            SharpCallback(callback,"SUCCESS!!!!");
        }

        /// <summary>
        /// A missing key replies with an empty string. Otherwise each comma-separated piece that
        /// parses as an integer is looked up in the local tenant table; the empty piece after the
        /// trailing comma is skipped. The list is returned as camelCase JSON.
        /// </summary>
        void FavoriteApps(string callback)
        {
            var favorites = PersistentLayer.Instance.GetString("Favorite Tenants", null);
            if (favorites == null)
            {
                SharpCallback(callback,"");
                return;
            }

            var list = new List<Tenant>();
            var unit = new TelmeZaUnitOfWork();
            var sFavs = favorites.Split(',');

            foreach (var s in sFavs)
            {
                int favId;
                if (Int32.TryParse(s, out favId))
                {
                    list.Add(unit.Tenant.Get(a => a.Id == favId));
                }
            }

            var sobj = CamelCaser(list);

            SharpCallback(callback, sobj);
        }

        /// <summary>
        /// Replies with the current tenant as camelCase JSON, or an empty string when there is
        /// none.
        /// </summary>
        void CurrentTenant(string callback)
        {
            var tenant = AppC.tenUtil.CurrentTenant;
            var strTenant = "";

            if (tenant != null)
            {
                strTenant = CamelCaser(tenant);
            }
            SharpCallback(callback, strTenant);
        }

        /// <summary>
        /// Replies with the language and the full locale joined by a comma; for example, locale
        /// en_US gives "en,en-US".
        /// </summary>
        void GetLanguage(string callback)
        {
            var locale = Application.Context.Resources.Configuration.Locale.ToString().Replace("_", "-");
            var language = Application.Context.Resources.Configuration.Locale.Language + "," + locale;
            SharpCallback(callback, language);
        }

        /// <summary>
        /// For a numeric id, it stores "current tenant", adds the id to "Favorite Tenants" if
        /// absent, and fetches the tenant. These writes happen before the fetch, so they stay when
        /// the fetch returns null; in that case an alert is shown through the main activity and
        /// "Fail" is sent. Non-numeric data skips all of this but still flips the view.
        /// </summary>
        async Task FlipToTenant(string data, string callback)
        {
            int dataId = 0;

            if(Int32.TryParse(data,out dataId))
            {
                PersistentLayer.Instance.Edit().PutInt("current tenant", dataId).Commit();
                var favorites = PersistentLayer.Instance.GetString("Favorite Tenants","");

                // Wrapping both sides in commas matches whole ids, so "1" does not match inside
                // "12,".
                if (!("," + favorites).Contains("," + data + ","))
                {
                    favorites = favorites + data + ",";
                    PersistentLayer.Instance.Edit().PutString("Favorite Tenants", favorites).Commit();
                }

                var tenant = await ANAPI.FetchTenantAsync(AppC.core.CurrentAppInfo.AppId, dataId);

                if (tenant == null)
                {
                    if (Main != null)
                    {
                        Main.ShowTenantAlert(string.Format(Application.Context.GetString(Resource.String.does_not_make_serving_area), AppC.core.CurrentAppInfo.TenantHeaderAppAlias),
                            string.Format(Application.Context.GetString(Resource.String.please_change_address), AppC.core.CurrentAppInfo.TenantHeaderAppAlias));
                    }

                    SharpCallback(callback, "Fail");
                    return;
                }

                var uow = new TelmeZaUnitOfWork();

                // Caches the fetched tenant in the local table that FavoriteApps reads.
                uow.Tenant.InsertOrReplace(tenant);
            }

            if (Main != null)
            {
                Main.FlipAnim();
            }
            else if (Settings != null)
            {
                Settings.LoadBSide();
            }
        }

        void ShowHideNetwork()
        {
            if (Main != null)
            {
                Main.ShowHideNetwork();
            }
        }

        /// <summary>
        /// Data is JSON carrying the url. Cookies are cleared on every call. An "authprocess" value
        /// of 1 marks a flow as already open, so a new view is created only when none is open and
        /// the main activity is alive. The gotoionic action clears the flag.
        /// </summary>
        void AuthExternal(string data)
        {
            var request = Newtonsoft.Json.JsonConvert.DeserializeObject<AnAuthRequest>(data);
            var anPersistentLayer = PersistentLayer.Instance;
            var current = anPersistentLayer.GetInt("authprocess", 0);
            var open = current == 1;
            CookieManager cookieManager = CookieManager.Instance;
            cookieManager.RemoveAllCookie();

            if (!open && Main != null)
            {
                anPersistentLayer.Edit().PutInt("authprocess", 1).Commit();
                Main.CreateNewView(request.url);
            }
        }

        /// <summary>
        /// A null URL is ignored. The tab has a gray toolbar and shows the page title. The manager
        /// is tied to the main activity when it is alive, otherwise to the settings activity. It
        /// launches the URL and then binds the service. Errors are logged and reported together
        /// with the URL.
        /// </summary>
        public void OpenCustomTabsIntent(string url)
        {
            if (url == null) return;
            try
            {
                var builder = new CustomTabsIntent.Builder();
                builder.SetToolbarColor((int)Color.Gray);
                builder.SetShowTitle(true);
                var customTabsIntent = builder.Build();

                if (MainOpen())
                {
                    manager = new CustomTabsActivityManager(Main);
                }
                else
                {
                    manager = new CustomTabsActivityManager(Settings);
                }

                manager.LaunchUrl(url, customTabsIntent);
                manager.BindService(null);
            }
            catch (Exception ex)
            {
                TraceLog.Unexpected(TAG, ex, "OpenCustomTabsIntent");
                AppC.Analytics.SendError<DroidFeatureHandler>(ErrorBuilder.New(ex).SetTracked(url, Application.Context), "OpenCustomTabsIntent");
            }
        }

        bool MainOpen()
        {
            if (Main != null)
            {
                return true;
            }

            return false;
        }

        #endregion Activities

        #region Helpers

        /// <summary>
        /// Reads the user-visible application label from the package manager.
        /// </summary>
        string GetAppName()
        {
            PackageManager packageManager = Application.Context.PackageManager;
            ApplicationInfo ai = packageManager.GetApplicationInfo(Application.Context.PackageName, 0);
            string appName = packageManager.GetApplicationLabel(ai);
            return appName;
        }

        /// <summary>
        /// Replies with pipe-separated fields: app version, device model, "Android", SDK level and
        /// current region; for example, "2.1|Pixel|Android|30|US".
        /// </summary>
        void About(string callback)
        {
            PackageInfo version = Android.App.Application.Context.PackageManager.GetPackageInfo(Android.App.Application.Context.PackageName, 0);
            string appVersion = version.VersionName;
            string deviceName = Build.Model;
            string osName = "Android";
            string osVersion = Build.VERSION.Sdk;
            string locale = System.Globalization.RegionInfo.CurrentRegion.ToString();
            var callbackValue = $"{appVersion}|{deviceName}|{osName}|{osVersion}|{locale}";
            SharpCallback(callback,callbackValue);
        }

        /// <summary>
        /// Accepts a dotted path of identifiers. Each part must be non-empty, must not start with a
        /// digit, and may contain only letters, digits, '_' or '$'. So "app.onDone" passes, while
        /// "a..b", "1cb" and "cb()" fail. Char.IsLetterOrDigit also accepts non-ASCII letters.
        /// </summary>
        private static bool IsCallbackName(string callback)
        {
            if (String.IsNullOrEmpty(callback))
            {
                return false;
            }

            foreach (var part in callback.Split('.'))
            {
                if (part.Length == 0 || Char.IsDigit(part[0]))
                {
                    return false;
                }

                foreach (var c in part)
                {
                    if (!(Char.IsLetterOrDigit(c) || c == '_' || c == '$'))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Serializes any object with camelCase property names; for example, BranchUrl becomes
        /// branchUrl, which is the form the page expects.
        /// </summary>
        string CamelCaser(object obj)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj,
                new Newtonsoft.Json.JsonSerializerSettings() { ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver() });
        }

        #endregion Helpers
    }
}
