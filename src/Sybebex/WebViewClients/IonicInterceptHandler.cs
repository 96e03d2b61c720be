/*
 * Drives the Ionic web view of MainActivity or SettingsWeb. Navigations go to DroidFeatureHandler,
 * leftover http(s) links open in a separate web activity, and a "code" query value found in URLs
 * is stored and placed in the page's sessionStorage. Persistent keys coordinate this: "skipNative"
 * is set by native:passthru, swallows one navigation in AuthExt, and is cleared by
 * native:roadblock, the sign-in callback or a stored code; "authprocess" blocks links in non-auth
 * views. After each page load, a script reads the first link inside an iframe and feeds it back
 * through AuthExt. Views are hidden on a found code or a main-frame error and shown again on the
 * next override.
 */
using Android.Content;
using Android.Net;
using Android.Util;
using Android.Views;
using Android.Webkit;
using AndroidX.AppCompat.App;
using Sybebex.Activities;
using Sybebex.Plumbing;
using AlriRo;
using AlriRo.AppInfo;
using AlriRo.PeristentLayer;
using Newtonsoft.Json;
using Plugin.Badge;
using System;
using System.Linq;

namespace Sybebex.WebViewClients
{
    internal class IonicInterceptHandler : WebViewClient
    {
        private static readonly PersistentLayer Store = PersistentLayer.Instance;

        private readonly DroidFeatureHandler _ionicHandler;

       
        private readonly WeakReference<AppCompatActivity> _context;

        /// <summary>
        /// True for the view used during sign-in. Only that view keeps loading URLs that AuthExt
        /// matched and stays visible on errors and codes.
        /// </summary>
        private bool _isAuthView = false;

        private bool _isCookieCleared = false;

        private readonly string jwt = @"YOUR_APP_JWT";
        private readonly string dbPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "zalvemex.db");

        public IonicInterceptHandler(MainActivity activity)
        {
            _context = new WeakReference<AppCompatActivity>(activity);
            _ionicHandler = new DroidFeatureHandler(activity, jwt, dbPath);
        }

        /// <summary>
        /// Binds the feature handler to this view up front; the other constructors rely on
        /// ShouldOverrideUrlLoading to set it.
        /// </summary>
        public IonicInterceptHandler(MainActivity activity, WebView view, bool isAuth = false)
        {
            _context = new WeakReference<AppCompatActivity>(activity);
            _ionicHandler = new DroidFeatureHandler(activity, jwt, dbPath);
            _ionicHandler.CurrentWebView = view;
            _isAuthView = isAuth;
        }

        public IonicInterceptHandler(SettingsWeb activity)
        {
            _context = new WeakReference<AppCompatActivity>(activity);
            _ionicHandler = new DroidFeatureHandler(activity, jwt, dbPath);
        }

        /// <summary>
        /// The stored push JSON is removed before it is deserialized, so each pending push is shown
        /// at most once, without navigating.
        /// </summary>
        public void ShowPush()
        {
            var pushDataString = PersistentLayer.Instance.GetString("pushData");
            if (!string.IsNullOrWhiteSpace(pushDataString))
            {
                PersistentLayer.Instance.Edit().RemoveKey("pushData").Commit();
                var data = JsonConvert.DeserializeObject<PushData>(pushDataString);
                _ionicHandler.ViewPushNotification(data, navigate: false);
            }
        }

        /// <summary>
        /// Navigates to url only when a pending push is stored, and consumes that push; with no
        /// pending push the call does nothing.
        /// </summary>
        public void NavigateUrl(string url)
        {              
            var pushDataString = PersistentLayer.Instance.GetString("pushData");
            if (!string.IsNullOrWhiteSpace(pushDataString))
            {
                PersistentLayer.Instance.Edit().RemoveKey("pushData").Commit();
                _ionicHandler.View(url);
            }
        }

        public Action OnLoadFinished { get; set; }

        private AppCompatActivity Activity
        {
            get
            {
                if (_context == null || !_context.TryGetTarget(out AppCompatActivity act))
                {
                    return null;
                }
                return act;
            }
        }

        public void RegisterOnLoadFinishedCallback(Action action)
        {
            // Multicast: each registration adds a handler, and all of them run after every page
            // load.
            OnLoadFinished += action;
        }
           

        public void ClearCookies() {
            if (CookieManager.Instance.HasCookies)
            {
                CookieManager.Instance.RemoveAllCookie();
            }
        }

        public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
            // Makes the view visible again in case an earlier error or code capture hid it.
            view.Visibility = ViewStates.Visible;
            
            _ionicHandler.CurrentWebView  = view;
            var persistentStore = Store.Edit();
            var url = request.Url.ToString();
            // native:roadblock clears skipNative and native:passthru sets it to 1, so AuthExt
            // swallows the next navigation it sees. Both URLs are consumed.
            if (url.StartsWith("native:roadblock", StringComparison.OrdinalIgnoreCase)) {
                persistentStore.RemoveKey("skipNative").Commit();
                return true;
            }
            if (url.StartsWith("native:passthru", StringComparison.OrdinalIgnoreCase)) {
                persistentStore.PutInt("skipNative", 1).Commit();
                return true;
            }

            // When AuthExt matched, a non-auth view drops the URL, while the auth view goes on to
            // the feature handler and the checks below.
            if (AuthExt(view, url))
            {
                if (!_isAuthView) {
                    return true;
                }
            }

            var triedExecute = _ionicHandler.TryExecute(url);
            if (!triedExecute)
            {
                // While authprocess is 1, every unhandled URL in a non-auth view is dropped,
                // including web links.
                var authLaunch = Store.GetInt("authprocess", 0) == 1;
                if (authLaunch && !_isAuthView)
                {
                    return true;
                }

                // Web links, apart from analytics requests, leave this view. They open in ASideWeb
                // when there is no current tenant and in BSideWeb when there is one, started from
                // the application context and so needing NewTask.
                if (!authLaunch && url.StartsWith("http", StringComparison.OrdinalIgnoreCase) && !url.Contains("googleanalytics", StringComparison.OrdinalIgnoreCase))
                {
                    Intent intent;
                    
                    //Need to know if we are comaing from tenant or appcore
                    if (AppC.tenUtil.CurrentTenant == null)
                    {
                        intent = new(Android.App.Application.Context, typeof(ASideWeb));
                    }
                    else {
                        intent = new(Android.App.Application.Context, typeof(BSideWeb));
                    }
                    intent.SetFlags(ActivityFlags.NewTask);

                    intent.PutExtra("url", url);
                    Android.App.Application.Context.StartActivity(intent);
                    return true;

                }

                // Anything else, such as a non-http scheme the feature handler declined, or any
                // URL while authprocess is set in the auth view, loads in this web view.
                return false;
            }

            return true;
        }

        

        /// <summary>
        /// The older string-based error callback only gives the failing URL a chance to carry a
        /// code or match the sign-in callback.
        /// </summary>
        public override void OnReceivedError(WebView view, [Android.Runtime.GeneratedEnum] ClientError errorCode, string description, string failingUrl)
        {
            AuthExt(view, failingUrl);
        }

        public override void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
        {
            AuthExt(view, request.Url.ToString());

            // A failed main-frame load hides a non-auth view; sub-resource failures leave it
            // visible.
            if (!_isAuthView && request.IsForMainFrame)
            {
                view.Visibility = ViewStates.Invisible;
            }
        }

        /// <summary>
        /// Returns true when the URL should be swallowed: it holds a code, it is the sign-in
        /// callback, or skipNative is 1. In the skipNative case the flag moves to 2, so exactly one
        /// URL is swallowed per passthru.
        /// </summary>
        private bool AuthExt(WebView view, string url)
        {
            if (ExtractCodeAndStore(view, url))
            {
                return true;
            }

            var skipNative = Store.GetInt("skipNative", 0);
            
            // The prefix test is case-insensitive and needs the sign-in host at index 0 and
            // "callback" anywhere in the URL. It clears skipNative without changing its value in
            // the local variable.
            if (!string.IsNullOrWhiteSpace(url) 
                && url.ToLower().IndexOf("https://signin.example") == 0 
                && url.ToLower().Contains("callback")) 
            {
                PersistentLayer.Instance.Edit().RemoveKey("skipNative").Commit();
                return true;
            }

            if (skipNative == 1)
            {
                Store.Edit().PutInt("skipNative", 2).Commit();
                return true;
            }

            return false;
        }

        private bool ExtractCodeAndStore(WebView view, string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return false;
            }

            // Relative or unparseable URLs are ignored, so only absolute URLs with a non-blank
            // "code" query value count. For "…/cb?code=abc", "abc" is stored under authCode.
            if (!System.Uri.TryCreate(url, UriKind.Absolute, out System.Uri uriResult))
            {
                return false;
            }

            var query = System.Web.HttpUtility.ParseQueryString(uriResult.Query);
            var code = query.Get("code");
            if (string.IsNullOrWhiteSpace(code))
            {
                return false;
            }

            var persist = Store.Edit();
            persist.PutString("authCode", code).Commit();

            // Serializing makes the code a quoted, escaped JavaScript string literal, so "abc"
            // runs as sessionStorage.setItem('code',"abc").
            var jsCode = JsonConvert.SerializeObject(code);

            // Before KitKat, EvaluateJavascript does not exist, so the script is run through a
            // javascript: URL instead.
            if (Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.Kitkat)
            {
                RunOnUiThread(() => view.LoadUrl("javascript:sessionStorage.setItem('code'," + jsCode + ")"));
            }
            else
            {
                RunOnUiThread(() => 
                view.EvaluateJavascript("sessionStorage.setItem('code'," + jsCode + ")", null));
            }

            persist.RemoveKey("skipNative").Commit();
            return true;
        }

        /// <summary>
        /// Returns the href of the first link in the first iframe, or null when the iframe, its
        /// document or the link is missing.
        /// </summary>
        private const string TokenExtractScript = @"(function() {
	var frame = document.getElementsByTagName('iframe')[0];
	if (!frame) {
		return null;
	}
	var doc = frame.contentDocument || frame.contentWindow.document;
	if (!doc) {
		return null;
	}
	var anchor = doc.getElementsByTagName('a')[0];
	if (!anchor){
		return null;
	}
	return anchor.href;
})()";

        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);

            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Kitkat)
            {
                // Only KitKat and later have EvaluateJavascript. The result arrives later in
                // TokenStoringCallback.
                RunOnUiThread(() => view.EvaluateJavascript(TokenExtractScript, new TokenStoringCallback(this, view)));
            }

            // Only MainActivity updates its network indicator; SettingsWeb hosts get just the
            // OnLoadFinished callbacks.
            var mainActivity = Activity as MainActivity;
            if (mainActivity != null)
            {
                mainActivity.ShowHideNetwork();
            }

            OnLoadFinished?.Invoke();
        }

        public override WebResourceResponse ShouldInterceptRequest(WebView view, string url)
        {
            return base.ShouldInterceptRequest(view, url);
        }

        /// <summary>
        /// Receives the script result, which EvaluateJavascript returns JSON-encoded: a string
        /// comes wrapped in double quotes and null comes as the text "null".
        /// </summary>
        private class TokenStoringCallback : Java.Lang.Object, IValueCallback
        {
            private readonly IonicInterceptHandler _handler;
            private readonly WebView _view;

            public TokenStoringCallback(IonicInterceptHandler handler, WebView view)
            {
                _handler = handler;
                _view = view;
            }

            public void OnReceiveValue(Java.Lang.Object value)
            {
                var jValue = value as Java.Lang.String;
                if (jValue == null)
                {
                    return;
                }

                var result = jValue.ToString();
                if (string.IsNullOrWhiteSpace(result) || result == "null")
                {
                    return;
                }

                if (result.StartsWith("\"") && result.EndsWith("\""))
                {
                    result = result.Substring(1, result.Length - 2);
                }

                if (!result.StartsWith("http"))
                {
                    return;
                }

                // The result only matters for its side effects: a stored code or a changed
                // skipNative. The returned flag is not used here.
                _handler.AuthExt(_view, result);
            }
        }

        private void RunOnUiThread(Action action)
        {
            var activity = Activity;
            if (activity == null)
            {
                action(); // Just run it, but expect an immediate gc after.
                return;
            }

            activity.RunOnUiThread(action);
        }

        public override void DoUpdateVisitedHistory(WebView view, string url, bool isReload)
        {
            // Catches codes in URLs that appear through history updates rather than a normal
            // navigation, and hides a non-auth view once a code is stored.
            base.DoUpdateVisitedHistory(view, url, isReload);
            if (ExtractCodeAndStore(view, url) && !_isAuthView)
            {
                view.Visibility = ViewStates.Invisible;
            }
        }
    }
}
