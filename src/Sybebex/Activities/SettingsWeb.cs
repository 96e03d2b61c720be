/*
 * Shows an Ionic page in a WebView with a progress overlay. The overlay hides when the intercept
 * handler reports that loading has finished. The page comes from the launching intent: a push id,
 * an explicit url, or the tenant settings route in the live folder.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.AppCompat.App;
using Sybebex.WebViewClients;
using AlriRo;
using System;

namespace Sybebex.Activities
{
    [Activity()]
    public class SettingsWeb : AppCompatActivity
    {
        WebView ionicView;
        /// <summary>
        /// This is the personal folder whose zalvemex/live/index.html serves the local routes.
        /// </summary>
        public string ionicPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
        ProgressBar progBar;
        FrameLayout progFrame;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.ionic_view);

            ionicView = FindViewById<WebView>(Resource.Id.ionicView);
            progBar = FindViewById<ProgressBar>(Resource.Id.IonicProgBar);
            progBar.Visibility = ViewStates.Visible;

            progFrame = FindViewById<FrameLayout>(Resource.Id.IonicProgFrame);
            progFrame.Visibility = ViewStates.Visible;

            NavigateWebView();
        }

        /// <summary>
        /// A positive "id" wins over "url". For example, id 42 loads the PushDetails route with
        /// pid=42. With no id and no url, TenantSettings loads. Otherwise the given url loads.
        /// </summary>
        void NavigateWebView()
        {
            var url = Intent.GetStringExtra("url");
            var pushID = Intent.GetIntExtra("id", 0);
            // The settings and client are applied before LoadUrl, so the first page load already
            // reports completion to OnWebViewLoadFinished.
            SetUpWebview();

            if (pushID > 0)
            {

                ionicView.LoadUrl(string.Format("file://{0}/zalvemex/live/index.html#/PushDetails/?pid={1}", ionicPath, pushID));
            }
            else if (string.IsNullOrWhiteSpace(url))
            {
                ionicView.LoadUrl("file://" + ionicPath + "/zalvemex/live/index.html#/TenantSettings");
            }
            else
            {
                ionicView.LoadUrl(url);
            }
        }

        #region -- Helpers --
        void SetUpWebview()
        {
            ionicView.Settings.AllowFileAccess = true;
            ionicView.Settings.AllowFileAccessFromFileURLs = true;
            ionicView.Settings.AllowUniversalAccessFromFileURLs = false;
            ionicView.Settings.JavaScriptEnabled = true;
            ionicView.Settings.JavaScriptCanOpenWindowsAutomatically = true;
            ionicView.Settings.DomStorageEnabled = true;
            ionicView.Settings.SetPluginState(WebSettings.PluginState.On);
            ionicView.Settings.SetLayoutAlgorithm(WebSettings.LayoutAlgorithm.SingleColumn);
            ionicView.Settings.UseWideViewPort = true;
            ionicView.Settings.LoadWithOverviewMode = true;
            ionicView.Settings.AllowContentAccess = true;
            ionicView.Settings.SetSupportMultipleWindows(true);
            ionicView.Settings.SetAppCacheEnabled(false);

            // The handler gets this activity and a callback that it calls when a page finishes
            // loading.
            var ihandler = new IonicInterceptHandler(this);
            ihandler.RegisterOnLoadFinishedCallback(OnWebViewLoadFinished);

            ionicView.SetWebViewClient(ihandler);
        }

        /// <summary>
        /// Hides both the progress bar and its frame once a page has loaded.
        /// </summary>
        void OnWebViewLoadFinished()
        {
            progBar.Visibility = ViewStates.Gone;
            progFrame.Visibility = ViewStates.Gone;
        }
        #endregion

        /// <summary>
        /// ClearTask with NewTask starts BSideWeb as the only activity in a fresh task.
        /// </summary>
        public void LoadBSide()
        {
            Intent intent = new Intent(this, typeof(BSideWeb));
            intent.AddFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
           
            this.StartActivity(intent);
        }

    }
}
