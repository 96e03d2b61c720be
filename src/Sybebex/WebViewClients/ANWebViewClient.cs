/*
 * Handles page events in the main web view of BSideWeb. Each finished load clears the refresh
 * spinner and shows the back control. When a non-file page fails to load and no active network is
 * found, the view gets a bundled no-internet page and the footer is hidden. The activity is held
 * through a weak reference, so every call goes through Main and is skipped once the activity has
 * been collected.
 */
using System;
using Android.Net;
using Android.Webkit;
using Sybebex.Activities;
using AlriRo;
using AlriRo.AppInfo;
using AlriRo.PeristentLayer;

namespace Sybebex.WebViewClients
{
    class ANWebViewClient :  WebViewClient
    {
        /// <summary>
        /// Weak so that this client does not keep the activity alive; Main yields null once the
        /// activity is collected.
        /// </summary>
        private WeakReference<BSideWeb> wContext;

        private BSideWeb Main {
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
        public ANWebViewClient(BSideWeb activity)
        {
            wContext = new WeakReference<BSideWeb>(activity);
        }

        public override void OnPageFinished(global::Android.Webkit.WebView view, string url)
        {
            base.OnPageFinished(view, url);
            Main?.resetRefresher();
            Main?.showBack();
            
        }

      

        /// <summary>
        /// Any load error clears the refresh spinner; a failing http or https page address is kept
        /// in prevUrl first.
        /// </summary>
        public override void OnReceivedError(global::Android.Webkit.WebView view, global::Android.Webkit.IWebResourceRequest request, global::Android.Webkit.WebResourceError error)
        {
            Main?.resetRefresher();

            // Errors on bundled file pages return here, so a failure of the offline page itself
            // cannot lead to another load of it.
            if (request.Url.Scheme == "file")
            {
                return;
            }
            else if (request.IsForMainFrame && (request.Url.Scheme == "http" || request.Url.Scheme == "https"))
            {
                BSideWeb.prevUrl = request.Url.ToString();
            }
            // The offline page replaces the view only when there is no network; with a network
            // present, the error page is left as the web view shows it.
            if (!TestConnection())
            {
                view.LoadUrl("file:///android_asset/baseFiles/Error/NoInternet.html");
                Main?.HideFooter();
                return;
            }

        }



      

         private bool TestConnection()
        {
            try
            {
                // Any non-null active network counts as connected. If the activity is gone, the
                // call on the null Main throws and the catch reports no connection.
                NetworkInfo netInfo = ((ConnectivityManager)Main.GetSystemService(Android.Content.Context.ConnectivityService)).ActiveNetworkInfo;
                if (netInfo != null)
                    return true;
                return false;
            }
            catch { return false; }
        }

    }
}
