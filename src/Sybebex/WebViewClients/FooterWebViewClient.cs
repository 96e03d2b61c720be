/*
 * Handles link taps inside the footer web view of BSideWeb and turns them into app actions. Once
 * the footer has finished its first load, IsLoaded is set and every later navigation is
 * intercepted. Web links open in the main view, tel: and mailto: go to system apps, and map: opens
 * a maps place page. Native footer URIs parsed by FooterNativeUri are dispatched by their action
 * to analytics events, share and SMS intents, local pages in SettingsWeb, the store page or a
 * custom tab. A failed footer load blanks and hides the footer. The activity is held through a
 * weak reference and read through the Activity property.
 */
using System;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.Browser.CustomTabs;
using AlriRo.AppInfo;
using AlriRo;
using AlriRo.Footer;
using AlriRo.API;
using Sybebex.Activities;
using Android.Graphics;

namespace Sybebex.WebViewClients
{
    public class FooterWebViewClient : WebViewClient
    {
        const string TAG = "FooterWebView";
        /// <summary>
        /// Weak so that the footer client does not keep the activity alive; Activity returns null
        /// once it is collected.
        /// </summary>
        WeakReference<BSideWeb> wContext;
        private BSideWeb Activity {
            get {
                if (wContext == null) {
                    return null;
                }
                BSideWeb b;
                if (wContext.TryGetTarget(out b)) {
                    return b;
                }
                return null;
            }
        }
        /// <summary>
        /// Set by OnPageFinished. Until then ShouldOverrideUrlLoading returns false, so the
        /// footer's own first load goes ahead inside the footer view.
        /// </summary>
        public bool IsLoaded { get; set; }

        /// <summary>
        /// Personal folder root; the local pages live below it under zalvemex/live.
        /// </summary>
        private string ionicPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

        /// <summary>
        /// Leaves wContext null, so Activity stays null and ShouldOverrideUrlLoading lets every URL
        /// load normally.
        /// </summary>
        public FooterWebViewClient()
        {
        }
        public FooterWebViewClient(BSideWeb context) : this()
        {
            wContext = new WeakReference<BSideWeb>(context);
        }


        /// <summary>
        /// Returning true keeps the URL out of the footer view. Every path after the IsLoaded check
        /// returns true, including schemes that match no branch, so the footer itself never
        /// navigates away once it has loaded.
        /// </summary>
        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            if (Activity == null) {
                return false;
            }
            if (!IsLoaded) {
                return false;
            }
            {
                if (url.StartsWith("http:") || url.StartsWith("https:"))
                {
                    AppC.Analytics.SendEvent("Footer", "Web", url);
                    // Web links are sent to the main content view, not the footer, and the footer
                    // stays as it is.
                    Activity.LoadUrl(url);
                    return true;
                }
                else if (url.StartsWith("tel:"))
                {
                    AppC.Analytics.SendEvent("Footer", "Telephone");
                    Android.Net.Uri uri = Android.Net.Uri.Parse(url);

                    // ActionView on a tel: URI opens the dialer with the number filled in; nothing
                    // is dialed automatically.
                    Intent intent = new Intent(Intent.ActionView, uri);
                    try
                    {
                        view.Context.StartActivity(intent);
                    }
                    catch (ActivityNotFoundException e) {
                        TraceLog.Unexpected(TAG, e, "ShouldOverrideUrlLoading");
                        AppC.Analytics.SendError<FooterWebViewClient>(ErrorBuilder.New(e), "ShouldOverrideUrlLoading");

                        Toast.MakeText(view.Context, Application.Context.GetString(Resource.String.notel), ToastLength.Long).Show();
                    }
                }
                else if (url.StartsWith("mailto:"))
                {
                    AppC.Analytics.SendEvent("Footer", "Email");
                    // Everything after the prefix, including any query part, becomes the single
                    // recipient in ExtraEmail.
                    var contact = url.Substring("mailto:".Length);

                    Intent intent = new Intent(Intent.ActionSend);
                    intent.PutExtra(Intent.ExtraEmail, new string[] {
                    contact
                });
                    // The message/rfc822 type limits the chooser to apps that handle email.
                    intent.SetType("message/rfc822");
                    try
                    {
                        view.Context.StartActivity(intent);
                    }
                    catch (ActivityNotFoundException e) {
                        TraceLog.Unexpected(TAG, e, "ShouldOverrideUrlLoading");
                        AppC.Analytics.SendError<FooterWebViewClient>(ErrorBuilder.New(e), "ShouldOverrideUrlLoading");
                        Toast.MakeText(view.Context, Application.Context.GetString(Resource.String.noemail), ToastLength.Long).Show();
                    }

                }
                else if (url.StartsWith("map:"))
                {
                    AppC.Analytics.SendEvent("Footer", "Map");

                    var map = url.Substring("map:".Length);
                    // The text after "map:" is appended unencoded to the maps place path and
                    // opened in the main view.
                    Activity.LoadUrl("https://www.google.com/maps/place/" + map);
                }
                else if (FooterNativeUri.IsNativeUri(url))
                {
                    var nativeUri = FooterNativeUri.Parse(url);
                    switch (nativeUri.Action)
                    {
                        // These actions are accepted and consumed but do nothing here.
                        case "tenantlist":
                        case "pushcat":
                            break;
                        case "pushlog":
                            {
                                // Points at the local app bundle under the personal folder with
                                // the PushLog route in the hash, and opens it in SettingsWeb
                                // instead of the main view.
                                string urlToLoad = "file://" + ionicPath + "/zalvemex/live/index.html#/PushLog";
                                AppC.Analytics.SendEvent("Footer", "PushLog", "PushLog");

                                Intent intent = new Intent(Activity, typeof(SettingsWeb));
                                intent.PutExtra("url", urlToLoad);
                    
                                Activity.StartActivity(intent);
                                break;
                            }
                        case "sms":
                            {
                                AppC.Analytics.SendEvent("Footer", "SMS");
                                // smsto: with no number opens the messaging app with the recipient
                                // left blank and the text in sms_body.
                                Android.Net.Uri sms_uri = Android.Net.Uri.Parse("smsto:");
                                var siteName = Activity.getAppName();
                                string smstext = "";
                                var tenant = AppC.tenUtil.CurrentTenant;

                                if (tenant != null)
                                {
                                    // With a current tenant, the text names the app, the tenant
                                    // and its Id and then adds the core share content; without
                                    // one, only the share content is sent.
                                    smstext = string.Format("Welcome to the {0}, {1}. App ID# {2}. {3}",
                                    siteName, tenant.Name, tenant.Id, AppC.core.ShareContent);
                                }
                                else
                                {
                                    smstext = AppC.core.ShareContent;
                                }
                                Intent sms_intent = new Intent(Intent.ActionSendto, sms_uri);
                                sms_intent.PutExtra("sms_body", smstext);

                                try
                                {
                                    Activity.StartActivity(sms_intent);
                                }
                                catch (ActivityNotFoundException)
                                {
                                    Toast.MakeText(view.Context, Application.Context.GetString(Resource.String.sms_not_sent), ToastLength.Long).Show();
                                }
                            }
                            break;
                        case "share":
                            AppC.Analytics.SendEvent("Footer", "AppShare");
                            // The device serial is sent as the device identifier for the share
                            // tracking event.
                            var androidId = Android.OS.Build.Serial;
                            AlriRo.API.ANTrackingAPI.RegisterANTrackingEvent("AppShare", "Android", androidId, "Footer", "AppShare", "none");

                            
                            string siteName2 = Activity.getAppName();
                            string content = AppC.core.CurrentAppInfo.ShareContent;
                            // Drops the last space-separated word of the share text, e.g. "Get our
                            // app here LINK" becomes "Get our app here "; a null ShareContent
                            // gives no words.
                            var strs = (content ?? string.Empty).Split(' ');
                            string desc= string.Empty;
                            for (int i = 0; i < strs.Length - 1; i++)
                            {
                                desc += strs[i] + " ";
                            }

                            string share_text = "";
   

                            var tenant2 = AppC.tenUtil.CurrentTenant;
                            if (tenant2 != null)
                            {
                                // The tenant message puts the trimmed description before the
                                // tenant's BranchUrl, which takes the place of the dropped last
                                // word.
                                share_text = string.Format("Welcome to the {0}, {1}. App ID# {2}. {3} {4}",
                                siteName2, tenant2.Name, tenant2.Id, desc, tenant2.BranchUrl);
                            }
                            else
                            {
                                share_text = AppC.core.ShareContent;
                            }

                            // Only a null share text stops the share. An empty string still opens
                            // the chooser.
                            if (share_text == null)
                            {
                                TraceLog.Warn(TAG, "Share button pressed but no content available to share");
                                Toast.MakeText(view.Context, Application.Context.GetString(Resource.String.appshare_empty), ToastLength.Short).Show();
                                return true;
                            }
                            else
                            {


                                Intent share_intent = new Intent(Intent.ActionSend);
                                share_intent.SetType("text/plain");
                                share_intent.PutExtra(Intent.ExtraText, share_text);

                                Activity.StartActivity(Intent.CreateChooser(share_intent, "Share App"));
                            }
                            break;
                        case "camera":
                            // Only checks for an email value and logs when it is missing; no
                            // camera is opened here.
                            if (string.IsNullOrWhiteSpace(nativeUri.QueryValues.GetValue("email", string.Empty)))
                            {
                                TraceLog.Warn(TAG, "Camera action has no email specified, ignoring");
                            }
                            break;
                        case "browse":
                            AppC.Analytics.SendEvent("Footer", "External Web", nativeUri.Data);
                            if (string.IsNullOrWhiteSpace(nativeUri.Data))
                            {
                                TraceLog.Info(TAG, "Native Browse action given but data string is null/empty/whitespace");
                                break;
                            }

                            try
                            {
                                var browseUri = nativeUri.Data;
                                if (!browseUri.ToLower().StartsWith("http"))
                                {
                                    browseUri = "http://" + browseUri;
                                }

                                OpenCustomTabsIntent(browseUri);
                            }
                            catch (ActivityNotFoundException e)
                            {
                                TraceLog.Unexpected(TAG, e, "ShouldOverrideUrlLoading");
                                AppC.Analytics.SendError<FooterWebViewClient>(ErrorBuilder.New(e).SetTracked(nativeUri.Data), "ShouldOverrideUrlLoading");
                                
                                Toast.MakeText(view.Context, Application.Context.GetString(Resource.String.webfail), ToastLength.Short).Show();
                                TraceLog.Warn(TAG, "No Activity found for {0}", nativeUri.Data);
                            }
                            break;
                        case "ionic":
                            {
                                if (string.IsNullOrWhiteSpace(nativeUri.Data))
                                {
                                    TraceLog.Info(TAG, "Native Browse action given but data string is null/empty/whitespace");
                                    break;
                                }
                                Android.Net.Uri built = Android.Net.Uri.Parse(nativeUri.Data);
                                // data only names the analytics event. For "/index.html#/PushLog"
                                // it is "PushLog" (the fragment minus its first character); with
                                // no '#', "/Foo" gives "Foo".
                                var urlParts = built.ToString().Split('#');
                                string data = "";
                                if (urlParts.Length > 1)
                                {
                                    data = urlParts[1].Substring(1);
                                }
                                else
                                {
                                    data = urlParts[0].Substring(1);
                                }
                                // The native data is appended as a path under zalvemex/live, so it
                                // must begin with '/'.
                                string urlToLoad = "file://" + ionicPath + "/zalvemex/live" + built;
                                // The full parsed data string is sent as the event label.
                                AppC.Analytics.SendEvent("Footer", data, built.ToString());

                                Intent intent = new Intent(Activity, typeof(SettingsWeb));
                                intent.PutExtra("url", urlToLoad);
                            
                                Activity.StartActivity(intent);
                                break;
                            }
                        case "rate":
                            AppC.Analytics.SendEvent("Footer", "Rate");
                            Android.Net.Uri uri = Android.Net.Uri.Parse(AppC.core.CurrentAppInfo.AndroidStoreUrl);
                            
                            Intent writeIntent = new Intent(Intent.ActionView, uri);
                            // Opens the store page as its own task and document, kept out of this
                            // app's back stack.
                            writeIntent.AddFlags(ActivityFlags.NoHistory | ActivityFlags.NewDocument | ActivityFlags.MultipleTask);

                            try {
                                Activity.StartActivity(writeIntent);
                            }
                            catch (ActivityNotFoundException ex) {
                                TraceLog.Unexpected(TAG, ex, "ShouldOverrideUrlLoading");
                                AppC.Analytics.SendError<FooterWebViewClient>(ErrorBuilder.New(ex), "ShouldOverrideUrlLoading");
                            }
                            break;
                        case "home":
                            {
                                AppC.Analytics.SendEvent("Footer", "Home");
                                // With tenant pages on, home just closes this activity to go back
                                // to the screen beneath.
                                if (AppC.core.CurrentAppInfo.EnableTenantIonic)
                                {
                                    Activity.Finish();
                                }
                                else
                                {
                                    // Without tenant pages, home reloads the start page in the
                                    // main view: the current tenant's Url if there is one, or else
                                    // the app's WebUrl.
                                    if (AppC.tenUtil.CurrentTenant != null)
                                    {
                                        Activity.LoadUrl(AppC.tenUtil.CurrentTenant.Url);
                                    }
                                    else
                                    {
                                        Activity.LoadUrl(AppC.core.CurrentAppInfo.WebUrl);
                                    }
                                }

                                break;
                            }
                        default:
                            // Unmatched actions such as "x:y" open the native data in the main
                            // view; Split always gives at least one element, so the else branch
                            // never runs.
                            var actions = nativeUri.Action.Split(':');
                            if (actions.Length > 0)
                            {
                                Activity.LoadUrl(nativeUri.Data);
                            }
                            else
                            {
                                AppC.Analytics.SendEvent("Footer", "Unknown Action");
                                Toast.MakeText(Activity, string.Format(Application.Context.GetString(Resource.String.fail_loadpage),nativeUri.Action), ToastLength.Short).Show();
                                TraceLog.Warn(TAG, "Ignoring unknown native command:{0}", nativeUri.Action);
                            }
                            break;
                    }
                    return true;
                }
            }
            return true;
        }

        /// <summary>
        /// Marks the footer as loaded, which turns on link interception, and asks the activity to
        /// refresh the push count shown in the footer.
        /// </summary>
        public override async void OnPageFinished(WebView webView, string url)
        {
            base.OnPageFinished(webView, url);
            IsLoaded = true;
            TraceLog.Debug(TAG, "Footer loaded");
            Activity.UpdatePushCount();

        }

        /// <summary>
        /// Any footer load error, including one for a sub-resource, swaps in a blank footer, hides
        /// it and logs the failing URL with the error code and description.
        /// </summary>
        public override void OnReceivedError(Android.Webkit.WebView view, IWebResourceRequest request, WebResourceError error)
        {
            Activity.loadBlankFooter();
            TraceLog.Warn(TAG, "Error loading footer, hiding");
            TraceLog.TraceWarn(TAG, "Footer Url:{0} {1} - {2}", view.Url, error.ErrorCode, error.Description);
            Activity.HideFooter();
        }





        /// <summary>
        /// Opens the URL in a gray-toolbar custom tab showing the page title. The tab is launched
        /// through CustomTabsActivityManager before its service is bound. A null URL does nothing.
        /// Any exception is logged and reported here and not passed on to the caller.
        /// </summary>
        public void OpenCustomTabsIntent(string url)
        {
            if (url == null)
            {
                return;
            }

            try
            {
                CustomTabsIntent.Builder builder = new CustomTabsIntent.Builder();
                builder.SetToolbarColor((int)Color.Gray);
                builder.SetShowTitle(true);
                CustomTabsIntent customTabsIntent = builder.Build();

                var tabManager = new CustomTabsActivityManager(Activity);
                tabManager.LaunchUrl(url, customTabsIntent);
                tabManager.BindService();
            }
            catch (Exception e)
            {
                TraceLog.Unexpected(TAG, e, "OpenCustomTabsIntent");
                AppC.Analytics.SendError<FooterWebViewClient>(ErrorBuilder.New(e).SetTracked(url, Activity), "OpenCustomTabsIntent");
            }
        }



    }



}
