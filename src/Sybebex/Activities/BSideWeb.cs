/*
 * Runs the main browsing screen: a toolbar with back button, tenant icon, name and settings
 * button, a content WebView with pull-to-refresh and a progress bar, and a separate footer
 * WebView. OnCreate picks the start URL in this order: the intent's "url" extra, then the current
 * tenant's URL, then the app's default web URL. It then starts the tenant icon and name lookup and
 * loads the footer from the tenant or app settings. Public helpers such as showBack,
 * resetRefresher, HideFooter, LoadUrl, loadBlankFooter and UpdatePushCount let the WebView clients
 * and other code drive the screen. The static prevUrl is shared with the refresh handler. The
 * screen also handles SMS permission requests and a press-back-twice-to-exit rule.
 */
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.AppCompat.App;
using Android.Webkit;
using Android.Widget;
using Sybebex.WebViewClients;
using AlriRo;
using AlriRo.TelmeZa;
using AlriRo.TelmeZa.Tables;
using AlriRo.AppInfo;
using AlriRo.PeristentLayer;
using AndroidX.SwipeRefreshLayout.Widget;
using RalreRex.WebChromeClients;
using System.Collections.Generic;
using System.Linq;
using Android;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using System.Threading.Tasks;
using Android.Graphics;

namespace Sybebex.Activities
{
    [Activity(Exported = false, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.KeyboardHidden)]
    public class BSideWeb : AppCompatActivity
    {
        public static BSideWeb instance;
        private WebView webPageView;
        private WebView footerView;
        private AndroidX.AppCompat.Widget.Toolbar toolBar;
        private Button backButton;
        private ImageView tenantIcon;
        private Button settingsButton;
        /// <summary>
        /// Static, so every instance of this activity shares it. When it is non-blank,
        /// pull-to-refresh loads it instead of reloading and then clears it.
        /// </summary>
        public static string prevUrl = "";
        private SwipeRefreshLayout refresher;
        private ProgressBar progressBar;
        private RelativeLayout root;
        /// <summary>
        /// Refresh(Y) compares a touch Y against this value: below it enables the refresher, and
        /// otherwise disables it.
        /// </summary>
        public float pullDownArea;
        private GestureDetector gestureDetector;
        private TextView tenantName;
        private const int PERMISSION_REQUESTCODE_SMS = 1;
        private const string TAG = "BSideWeb";
        /// <summary>
        /// Set by the first back press at the root of the history and cleared 2000 ms later. A
        /// second press while it is set exits the app.
        /// </summary>
        private bool onBackPressedOnce = false;

        protected override async void OnCreate(Bundle savedInstanceState)
        {

            base.OnCreate(savedInstanceState);
            if (Intent.GetBooleanExtra("NoIonic", false))
            {
                OverridePendingTransition(Resource.Animation.zoom_in_img, Resource.Animation.zoom_out_img);
                // Because OnCreate is async void, this await returns control to the framework. The
                // layout and fields below are only set 3.5 s later, while the activity lifecycle
                // keeps going.
                await Task.Delay(3500);
            }
            SetContentView(Resource.Layout.main_page);
            webPageView = FindViewById<WebView>(Resource.Id.ContentWebView);
            footerView = FindViewById<WebView>(Resource.Id.FooterWebView);
            toolBar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.ToolBar);
            backButton = FindViewById<Button>(Resource.Id.backButton);
            tenantIcon = FindViewById<ImageView>(Resource.Id.tenantIcon);
            settingsButton = FindViewById<Button>(Resource.Id.settingsButton);
            refresher = FindViewById<SwipeRefreshLayout>(Resource.Id.extendedWebViewRefresher);
            progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
            tenantName = FindViewById<TextView>(Resource.Id.tenantName);
            root = FindViewById<RelativeLayout>(Resource.Id.root);

            //set refresher colors
            refresher.SetColorSchemeColors(Android.Graphics.Color.Gray);

            //set toolbar
            SetSupportActionBar(toolBar);
            // The tenant icon stays hidden until SetIcon has finished loading the image, which can
            // include a network download.
            tenantIcon.Visibility = ViewStates.Gone;
            SupportActionBar.Title = "";
            // When the "Roll Up" extra is true, a modal dialog names the current tenant's server;
            // it can only be dismissed with OK.
            bool result = Intent.GetBooleanExtra("Roll Up", false);
            if (result)
            {
                Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
                alert.SetMessage(string.Format(GetString(Resource.String.you_are_using_x_server), AppC.tenUtil.CurrentTenant.Name));
                alert.SetIcon(Android.Resource.Drawable.IcDialogInfo);
                alert.SetPositiveButton(Android.Resource.String.Ok, (s, e) =>
                {
                    alert.Dispose();
                });
                alert.SetCancelable(false);
                alert.Show();
            }

            //setup WebView
            SetUpWebView();

            //load Url
            string redircUrl = Intent.GetStringExtra("url");
            if (!string.IsNullOrWhiteSpace(redircUrl))
            {
                webPageView.LoadUrl(redircUrl);
            }


            else
            {
                if (AppC.tenUtil.CurrentTenant != null)
                {
                    // This branch assumes the current tenant's Url is usable; it is not checked
                    // for blank the way the "url" extra is.
                    webPageView.LoadUrl(AppC.tenUtil.CurrentTenant.Url);
                }
                else
                {
                    webPageView.LoadUrl(AppC.core.CurrentAppInfo.WebUrl);
                }
            }
            // SetIcon is async void and is not awaited, so the footer starts loading while the
            // tenant icon may still be downloading.
            SetIcon();

            LoadFooter();

            //buttons
            tenantIcon.Click += (e, f) =>
            {
                // When EnableTenantIonic is set, tapping the icon closes this screen instead of
                // going to the tenant's home URL.
                if (AppC.core.CurrentAppInfo.EnableTenantIonic)
                {
                    Finish();
                    return;
                }
                if (AppC.tenUtil.CurrentTenant == null)
                {
                    webPageView.LoadUrl(AppC.core.CurrentAppInfo.WebUrl);
                    return;
                }
                webPageView.LoadUrl(AppC.tenUtil.CurrentTenant.Url);
            };
            backButton.Visibility = ViewStates.Gone;
            backButton.SetBackgroundResource(Resource.Drawable.nav_back_arrow);
            backButton.Click += (e, f) =>
            {
                if (webPageView.CanGoBack())
                {
                    webPageView.GoBack();
                }
            };
            settingsButton.Click += (e, f) =>
            {
                StartActivity(typeof(SettingsWeb));
            };

            //swipe referesher
            refresher.Refresh += (e, f) =>
            {
                if (string.IsNullOrWhiteSpace(prevUrl))
                {
                    webPageView.Reload();
                }
                else
                {
                    webPageView.LoadUrl(prevUrl);
                }
                prevUrl = "";
                // The footer is reloaded on every pull as well, and is made visible again if it
                // already had a URL. This undoes HideFooter.
                footerView.Reload();
                if (footerView.Url != null)
                    footerView.Visibility = ViewStates.Visible;
            };
        }

        /// <summary>
        /// The log lists each requested permission with its result, for example "1:
        /// android.permission.SEND_SMS:Granted". The SMS request code takes no further action here.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            TraceLog.TraceDebug(TAG, "OnRequestPermissionsResult {0}: {1}", requestCode, string.Join(",", permissions.Zip(grantResults, (s, p) => string.Format("{0}:{1}", s, p))));
            switch (requestCode)
            {
                case PERMISSION_REQUESTCODE_SMS:
                    break;
                default:
                    TraceLog.Info(TAG, "Ignoring Unknown Permission Request Code:{0}", requestCode);
                    break;
            }
        }

        #region Custom Methods
        public void SetUpWebView()
        {
            //setup WebView
            webPageView.Settings.JavaScriptEnabled = true;
            webPageView.Settings.JavaScriptCanOpenWindowsAutomatically = true;
            webPageView.Settings.UseWideViewPort = true;
            webPageView.Settings.LoadWithOverviewMode = true;
            // Only the content view gets the progress-bar chrome client; the footer has JavaScript
            // and its own client only.
            webPageView.SetWebViewClient(new ANWebViewClient(this));
            ANWebChromeClient ch = new ANWebChromeClient();
            ch.SetUpProgressBar(progressBar);
            webPageView.SetWebChromeClient(ch);

            //setup footer webview
            footerView.Settings.JavaScriptEnabled = true;
            footerView.SetWebViewClient(new FooterWebViewClient(this));


        }

        /// <summary>
        /// A tenant's FooterUrl takes precedence over the app's FooterBaseUri. A blank or null URL
        /// hides the footer instead of loading it.
        /// </summary>
        private void LoadFooter()
        {
            string url = "";
            if (AppC.tenUtil.CurrentTenant != null)
            {
                url = AppC.tenUtil.CurrentTenant.FooterUrl;
            }
            else
            {
                url = AppC.core.CurrentAppInfo.FooterBaseUri;
            }
            if (string.IsNullOrWhiteSpace(url))
            {
                footerView.Visibility = ViewStates.Gone;
            }
            else
            {
                footerView.LoadUrl(url);
                footerView.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Looks up the current tenant in the local database by Id and shows its name, or the app
        /// label if there is no match or the name is blank. Names longer than 12 characters keep
        /// their first 12 plus "...", so a 15-character name shows as 15 characters.
        /// </summary>
        private async void SetIcon()
        {
            TelmeZaUnitOfWork work = new TelmeZaUnitOfWork();
            Tenant dbTenant = null;
            if (AppC.tenUtil.CurrentTenant != null)
            {
                dbTenant = work.Tenant.Get(a => a.Id == AppC.tenUtil.CurrentTenant.Id);
            }
            if (dbTenant != null && !string.IsNullOrWhiteSpace(dbTenant.Name))
            {
                string tenantNameText = "";
                if (dbTenant.Name.Length > 12)
                {
                    tenantNameText = dbTenant.Name.Substring(0, 12) + "...";
                }
                else
                {
                    tenantNameText = dbTenant.Name;
                }
                tenantName.Text = tenantNameText;
            }
            else
            {
                ApplicationInfo ai = PackageManager.GetApplicationInfo(PackageName, 0);
                string appName = PackageManager.GetApplicationLabel(ai);
                string tenantNameText = "";
                if (appName.Length > 12)
                {
                    tenantNameText = appName.Substring(0, 12) + "...";
                }
                else
                {
                    tenantNameText = appName;
                }
                tenantName.Text = tenantNameText;
            }



            if (dbTenant != null && !string.IsNullOrWhiteSpace(dbTenant.IconUrl))
            {
                FileManagerUtility fileMan = new FileManagerUtility();
                // The icon is saved under a per-tenant folder, <MyDocuments>/<tenant Id>, which is
                // created on first use.
                string localUrl = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + string.Format("/{0}", dbTenant.Id);
                if (!System.IO.Directory.Exists(localUrl))
                {
                    System.IO.Directory.CreateDirectory(localUrl);
                }
                await fileMan.DownloadFile(dbTenant.IconUrl, localUrl, AlriRo.TelmeZa.Tables.FileType.TenantIcon);
                // The stored image is found by matching the tenant's IconUrl, so it must be read
                // after DownloadFile has completed.
                Bitmap image = fileMan.OpenImage(f => f.FileUrl == dbTenant.IconUrl);
                tenantIcon.SetImageBitmap(image);
            }
            else
            {
                tenantIcon.SetImageResource(Resource.Drawable.AppIcon);
            }

            tenantIcon.Visibility = ViewStates.Visible;
        }
        public override void OnBackPressed()
        {
            //go back webview
            if (webPageView?.CanGoBack() == true)
            {
                webPageView.GoBack();
            }

                //close app
            else
            {
                if (onBackPressedOnce)
                {
                    base.OnBackPressed();
                    // base.OnBackPressed finishes the activity, and JavaSystem.Exit(0) then ends
                    // the whole process.
                    Java.Lang.JavaSystem.Exit(0);
                }
                else
                {
                    onBackPressedOnce = true;
                    Toast.MakeText(this, GetString(Resource.String.click_back_again_close), ToastLength.Short).Show();
                    new Handler().PostDelayed(() =>
                    {
                        onBackPressedOnce = false;
                    }, 2000);
                }

            }

        }
        /// <summary>
        /// Called by the content WebView's client so the toolbar back arrow shows only when there
        /// is history to go back to.
        /// </summary>
        public void showBack()
        {
            if (webPageView.CanGoBack())
            {
                backButton.Visibility = ViewStates.Visible;
            }
            else
            {
                backButton.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Marshals onto the UI thread so WebView client callbacks or background code can stop the
        /// spinner.
        /// </summary>
        public void resetRefresher()
        {
            RunOnUiThread(new System.Action(() =>
            {
                refresher.Refreshing = false;
            }));
        }

        public void startRefreshing(bool refresh)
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

        public void HideFooter()
        {
            footerView.Visibility = ViewStates.Gone;
        }
        public void LoadUrl(string url)
        {
            webPageView.LoadUrl(url);
        }

        public void loadBlankFooter()
        {
            footerView.LoadUrl("about:blank");
        }

        public string getAppName()
        {
            ApplicationInfo ai = PackageManager.GetApplicationInfo(PackageName, 0);
            string appName = PackageManager.GetApplicationLabel(ai);
            return appName;
        }

        /// <summary>
        /// If the app already has SEND_SMS or the activity is finishing, nothing happens. When
        /// Android advises a rationale, a notice dialog is shown first, and its OK calls back with
        /// showRational false. That second pass goes straight to RequestPermissions, so the dialog
        /// never repeats, and the answer arrives in OnRequestPermissionsResult under
        /// PERMISSION_REQUESTCODE_SMS.
        /// </summary>
        public void AskForSMSPermssion(bool showRational = true)
        {
            if (this.IsFinishing)
            {
                return;
            }

            if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.SendSms) == Android.Content.PM.Permission.Granted)
            {
                return;
            }

            if (showRational && ActivityCompat.ShouldShowRequestPermissionRationale(this, Manifest.Permission.SendSms))
            {
                Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
                alert.SetTitle(GetString(Resource.String.notice)).SetMessage(GetString(Resource.String.sms_continue))
                .SetPositiveButton(Android.Resource.String.Ok, (s, e) =>
                {
                    AskForSMSPermssion(false);
                })
                .SetCancelable(false);
                alert.Show();
            }
            else
            {
                ActivityCompat.RequestPermissions(this, new string[] { Manifest.Permission.SendSms }, PERMISSION_REQUESTCODE_SMS);
            }
        }

        /// <summary>
        /// Pushes the stored "Push Log Count" (default 0) into the footer page's showCounter
        /// function as a quoted string; a count of 3 becomes showCounter('3').
        /// </summary>
        public void UpdatePushCount()
        {
            int count = PersistentLayer.Instance.GetInt("Push Log Count", 0);
            // EvaluateJavascript only exists from KitKat on; older versions run the same call
            // through a javascript: URL.
            if (Build.VERSION.SdkInt < BuildVersionCodes.Kitkat)
            {
                footerView.LoadUrl(string.Format("javascript:showCounter('{0}')", count));
            }
            else
            {
                footerView.EvaluateJavascript(string.Format("showCounter('{0}')", count), null);
            }
        }
        #endregion

    }
}
