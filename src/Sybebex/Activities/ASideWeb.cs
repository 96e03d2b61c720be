/*
 * Hosts a secondary in-app browser screen: a header with a title, back and close buttons, a
 * pull-to-refresh wrapper and a progress bar around a WebView. OnCreate wires the views,
 * configures the WebView and loads the intent's "url" extra or the app's default web URL.
 * WebViewClientHandler reports back through the activity's public members: it updates the header
 * title and back-button visibility when a page finishes, and stops the refresh spinner. After a
 * failed main-frame http(s) load it stores that URL in prevUrl, so the next pull-to-refresh
 * retries it. With no active network it also shows a bundled offline page.
 */
using Android.App;
using Android.OS;
using AndroidX.AppCompat.App;
using Android.Webkit;
using Android.Widget;
using RalreRex.WebChromeClients;
using AlriRo.AppInfo;
using AndroidX.SwipeRefreshLayout.Widget;
using Android.Graphics;
using Android.Views;
using Android.Content.PM;
using System;

namespace Sybebex.Activities
{

    [Activity(Exported = false, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.KeyboardHidden)]
    public class ASideWeb : AppCompatActivity
    {
        private TextView pageTitle;
        private SwipeRefreshLayout refresher;
        private WebView webView;
        private ProgressBar progressBar;
        /// <summary>
        /// Threshold for Refresh(Y): a touch Y below this value enables the swipe refresher, and
        /// any other value disables it.
        /// </summary>
        private float pullDownArea;
        private GestureDetector gestureDetector;
        private Button backButton;
        /// <summary>
        /// Set by WebViewClientHandler after a main-frame http(s) load fails; the refresh handler
        /// loads it in place of Reload and then clears it.
        /// </summary>
        public string prevUrl;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.webview_page);
            pageTitle = FindViewById<TextView>(Resource.Id.page_title);
            backButton = FindViewById<Button>(Resource.Id.headerBackButton);
            Button closeButton = FindViewById<Button>(Resource.Id.headerCloseButton);
            webView = FindViewById<WebView>(Resource.Id.webView);
            refresher = FindViewById<AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout>(Resource.Id.extendedWebViewRefresher);
            progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);

            // This placeholder title is shown until the first OnPageFinished replaces it through
            // SetUpTitle.
            pageTitle.Text = GetString(Resource.String.title_activity_my_tenants);
            SetUpWebview();
            string redircUrl = Intent.GetStringExtra("url");
            if (!string.IsNullOrWhiteSpace(redircUrl))
            {
                webView.LoadUrl(redircUrl);
            }
            else
            {
                webView.LoadUrl(AppC.core.CurrentAppInfo.WebUrl);
            }
            // The back button starts hidden; SetUpTitle shows it after each finished page if the
            // WebView has history.
            backButton.Visibility = ViewStates.Gone;
            backButton.Click += (e, f) =>
            {
                if (webView.CanGoBack())
                {
                    webView.GoBack();
                }
            };
            closeButton.Click += (e, f) =>
            {
                Finish();
            };

            //swipe referesher
            refresher.SetColorSchemeColors(Android.Graphics.Color.Gray);
            // After an error the WebView may be showing the offline page, so reloading it would
            // not retry the failed site; loading prevUrl does.
            refresher.Refresh += (e, f) =>
            {
                if (string.IsNullOrWhiteSpace(prevUrl))
                {
                    webView.Reload();
                }
                else
                {
                    webView.LoadUrl(prevUrl);
                }
                prevUrl = "";
            };
        }

        /// <summary>
        /// The hardware back button walks WebView history first and closes the screen only when
        /// there is nothing left to go back to.
        /// </summary>
        public override void OnBackPressed()
        {
            if (webView.CanGoBack())
            {
                webView.GoBack();
            }
            else
            {
                Finish();
            }
        }

        private void SetUpWebview()
        {
            webView.Settings.JavaScriptEnabled = true;
            webView.Settings.JavaScriptCanOpenWindowsAutomatically = true;
            webView.Settings.UseWideViewPort = true;
            webView.Settings.LoadWithOverviewMode = true;
            webView.Settings.AllowContentAccess = true;
            webView.SetWebViewClient(new WebViewClientHandler(this));
            ANWebChromeClient ch = new ANWebChromeClient();
            ch.SetUpProgressBar(progressBar);
            webView.SetWebChromeClient(ch);
        }

        /// <summary>
        /// Titles longer than 15 characters keep their first 14 and gain "...": a 20-character
        /// title becomes 17 characters, while one of exactly 15 is left as is.
        /// </summary>
        public void SetUpTitle(string title)
        {
            if (title.Length > 15)
            {
                title = title.Substring(0, 14) + "...";
            }
            pageTitle.Text = title;
            if (webView.CanGoBack())
            {
                backButton.Visibility = ViewStates.Visible;
            }

            else
            {
                backButton.Visibility = ViewStates.Gone;
            }
        }

        public void resetRefresh()
        {
            refresher.Refreshing = false;
        }

        private void startRefreshing(bool refresh)
        { 
            if (refresh)
            {
                refresher.Enabled = true;
            }
            else
            {
                refresher.Enabled = false;
            }
        }

        /// <summary>
        /// With pullDownArea at 5, Y = 3 enables the refresher and Y = 5 or more disables it.
        /// </summary>
        public void Refresh(float Y)
        {
            if (Y < pullDownArea)
            {
                startRefreshing(true);
            }
            else
            {
                startRefreshing(false);
            }
        }

    }

    /// <summary>
    /// Holds the activity through a WeakReference so the WebView's client does not keep the
    /// activity alive; Main returns null once the activity has been collected.
    /// </summary>
    public class WebViewClientHandler : WebViewClient
    {
        private const string TAG = "WebViewClientHandler";
        private System.WeakReference<ASideWeb> wContext;
        private ASideWeb Main
        {
            get
            {
                if (wContext == null)
                {
                    return null;
                }
                if (wContext.TryGetTarget(out ASideWeb target))
                {
                    return target;
                }
                return null;
            }
        }

        public WebViewClientHandler(ASideWeb activity)
        {
            wContext = new WeakReference<ASideWeb>(activity);
        }

        /// <summary>
        /// Uses the page's title if it is not blank, and otherwise the URL. Either way, SetUpTitle
        /// truncates it and updates the back button.
        /// </summary>
        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);
            if (!string.IsNullOrWhiteSpace(view.Title))
            {
                Main.SetUpTitle(view.Title);
            }
            else
            {
                Main.SetUpTitle(url);
            }
            Main.resetRefresh();
        }

        public override void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
        {
            // The spinner is cleared before any early return, so a failed load never leaves the
            // refresher spinning.
            Main.resetRefresh();

            // Errors on file: URLs, such as the bundled offline page itself, get no further
            // handling, so they never trigger another offline-page load.
            if (request.Url.Scheme == "file")
            {
                return;
            }
            if (request.IsForMainFrame && (request.Url.Scheme == "http" || request.Url.Scheme == "https"))
            {
                Main.prevUrl = request.Url.ToString();
            }

            //show no internet
            if (!TestConnection())
            {
                view.LoadUrl("file:///android_asset/baseFiles/Error/NoInternet.html");
            }
        }

        /// <summary>
        /// Reports true only when ConnectivityManager has an active network. A null result or any
        /// exception counts as offline.
        /// </summary>
        private bool TestConnection()
        {
            try
            {
                var connectivityManager = (Android.Net.ConnectivityManager)Main.GetSystemService(Android.Content.Context.ConnectivityService);
                var activeConnection = connectivityManager.ActiveNetworkInfo;
                if (activeConnection != null)
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
    }
}
