using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Webkit;
using Android.Widget;
using AndroidX.AppCompat.App;
using Sybebex.Activities;
using Sybebex.Push;
using RalreRex;
using Sybebex.WebViewClients;
using AlriRo;
using AlriRo.AppInfo;
using AlriRo.PeristentLayer;
using RalreRex.WebChromeClients;
using Java.IO;
using Newtonsoft.Json;
using Plugin.Badge;
using System.Net.Http;
using static Android.Views.Animations.Animation;
using Android.Views.Animations;
using Android.Views;

namespace Sybebex 
{
	/// <summary>
	/// Orientation and keyboard changes are handled without recreating the activity, so web view
	/// state survives rotation.
	/// </summary>
	[Activity(Icon = "@drawable/icon", ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Keyboard | ConfigChanges.ScreenLayout | ConfigChanges.Orientation | ConfigChanges.ScreenSize, Exported = false)]
	public class MainActivity : AppCompatActivity
	{
		private const string TAG = "MainActivity";
		WebView ionicView;
		WebView subView;
		RelativeLayout root;

		private Android.Views.Animations.Animation fadeIn;
		private Android.Views.Animations.Animation fadeOut;

		string shareUrl;
		Android.Net.Uri SMSUri;

		TextView internetLabel;

		public string ionicPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
		bool onBackPressedOnce = false;
		IonicInterceptHandler handler;
		IonicInterceptHandler subHandler;

		ProgressBar progressBar;

		bool isInit = false;

		public static string VERSION;

		bool backPressedAgain;

		public MainActivity()
		{
			TraceLog.Verbose(TAG, "ctor");
		}

		protected async override void OnCreate(Bundle bundle)
		{
			// Clears leftover flags from an earlier session before any view is set up.
			PersistentLayer.Instance.Edit().RemoveKey("skipNative").Commit();
			PersistentLayer.Instance.Edit().RemoveKey("authprocess").Commit();

			base.OnCreate(bundle);

			if (Intent.GetBooleanExtra("settingsFlip", false))
			{
				PersistentLayer.Instance.Edit().PutBool("Flipped", true).Commit();
				this.OverridePendingTransition(Resource.Animation.slide_reverse_foward_in, Resource.Animation.slide_reverse_foward_out);
				// Gives the reverse slide transition time to play before the layout is shown.
				await Task.Delay(3500);
			}

			SetContentView(Resource.Layout.Main);
            
			ionicView = FindViewById<WebView>(Resource.Id.ionicView);
			root = FindViewById<RelativeLayout>(Resource.Id.root);
			fadeIn = AnimationUtils.LoadAnimation(this, Resource.Animation.fadeIn);
			fadeOut = AnimationUtils.LoadAnimation(this, Resource.Animation.fadeOut);
			internetLabel = FindViewById<TextView>(Resource.Id.NoInternetLbl);
			progressBar = FindViewById<ProgressBar>(Resource.Id.progress_bar);

			PackageInfo PInfo = ApplicationContext.PackageManager.GetPackageInfo(ApplicationContext.PackageName, 0);
			VERSION = PInfo.VersionName;
			AppC.Analytics.SetAppVersion(VERSION);

			bool roll = Intent.GetBooleanExtra("Roll Up", false);

			if (roll)
			{
				Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
				// Assumes a current tenant whenever the rollback extra is set, and throws if there
				// is none.
				alert.SetMessage(string.Format(GetString(Resource.String.RollbackMessage), AppC.tenUtil.CurrentTenant.Name))
					.SetIcon(Android.Resource.Drawable.IcDialogAlert)
					.SetPositiveButton(Android.Resource.String.Ok, (s, e) =>
					   {
						   alert.Dispose();
					   })
					.SetCancelable(false).Show();

			}

			SetUpWebview();

			var tags = PersistentLayer.Instance.GetStringSet("tags", null);
			if (tags != null)
			{
				foreach (var id in tags)
				{
					TraceLog.Verbose(TAG, "!!!-- Registering for push with id " + id);
				}
			}
			// Push registration runs before any push is handled. The push is read from the launch
			// intent, not the bundle.
			await FcmAzure.RegisterAzureAsync(this, tags);
			FcmAzure.currentActivity = this;
			ProcessPushNotification(bundle);
		}

		public void ProcessPushNotification(Bundle bundle)
		{
			int showPush = Intent.GetIntExtra("showPush", 0);

			// Opens a push only when the launch intent marks it with showPush set to 1. The
			// message itself comes from the persisted pushData.
			if (showPush != 1)
				return;

			var d = PersistentLayer.Instance.GetString("pushData", null);
			if (string.IsNullOrWhiteSpace(d))
				return;

			var pd = JsonConvert.DeserializeObject<AlriRo.PushData>(d);
			if (pd == null)
				return;

			AppC.Analytics.PushNotification("Push", "Messages", "Open", pd.Id);

			if (!string.IsNullOrWhiteSpace(pd.Url))
			{
				// URLs with an http or https scheme are navigated directly. Anything else is
				// handed to the dashboard's push view.
				if (pd.Url.Contains("http://") || pd.Url.Contains("https://"))
					navigatePushUrl(pd.Url);

				else
					this.showPush();
			}
		}

		public void showPush()
		{
			RunOnUiThread(() =>
			{
				handler.ShowPush();
			});
		}

		public void navigatePushUrl(string url)
		{
			RunOnUiThread(() =>
			{
				handler.NavigateUrl(url);
			});
		}

		protected override void OnResume()
		{
			base.OnResume();

			if (internetLabel != null)
				ShowHideNetwork();
		}


		/// <summary>
		/// With the dashboard enabled, the page fades out, is blanked, fades back in, and the
		/// activity is then recreated. The delays are set to match the fade animations.
		/// </summary>
		public async void FlipAnim()
		{
			if (AppC.core.CurrentAppInfo.EnableTenantIonic) // WebView
			{
				root.StartAnimation(fadeOut);
				await Task.Delay(1450);
				ionicView.LoadUrl("about:blank");
				root.StartAnimation(fadeIn);
				await Task.Delay(1400);
				this.Recreate();
			}

			else // BsideWeb
			{
				Intent intent = new Intent(this, typeof(BSideWeb));
				intent.PutExtra("NoIonic", true);
				intent.AddFlags(ActivityFlags.ClearTop);
				StartActivity(intent);
			}
		}

		/// <summary>
		/// A second back press within 2 seconds exits the whole process. A single press only shows
		/// a toast.
		/// </summary>
		public override void OnBackPressed()
		{
			if (onBackPressedOnce)
			{
				base.OnBackPressed();
				Java.Lang.JavaSystem.Exit(0);
			}
			else
			{
				onBackPressedOnce = true;
				Toast.MakeText(this, GetString(Resource.String.Press_Back_Again), ToastLength.Short).Show();

				new Handler().PostDelayed(() => { onBackPressedOnce = false; }, 2000);
			}
		}

		public void SetUpWebview()
		{
#if DEBUG
			if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
			{
				WebView.SetWebContentsDebuggingEnabled(true);
			}
#endif

			handler = new IonicInterceptHandler(this, ionicView);

			ionicView.Settings.AllowFileAccess = true;
			ionicView.Settings.AllowFileAccessFromFileURLs = true;
			ionicView.Settings.AllowUniversalAccessFromFileURLs = false;
			ionicView.Settings.JavaScriptEnabled = true;
			ionicView.Settings.JavaScriptCanOpenWindowsAutomatically = true;
			ionicView.Settings.DomStorageEnabled = true;
			ionicView.Settings.SetPluginState(WebSettings.PluginState.On);
#pragma warning disable CS0618 // Type or member is obsolete
			ionicView.Settings.SetLayoutAlgorithm(WebSettings.LayoutAlgorithm.SingleColumn);
#pragma warning restore CS0618 // Type or member is obsolete
			ionicView.Settings.UseWideViewPort = true;
			ionicView.Settings.LoadWithOverviewMode = true;
			ionicView.Settings.LoadsImagesAutomatically = true;
			ionicView.Settings.AllowContentAccess = true;
			ionicView.Settings.SetSupportMultipleWindows(true);
			// Cache is turned off so local storage values read back after reopening are not stale
			// cached copies.
			ionicView.Settings.SetAppCacheEnabled(false); //AP2-973: If the cache is enabled and it Store a value in local storage, and then remove the app from the notification toolbar, then go back to the app, the value return to the app with the back() method is the value saved in the cache.

			ionicView.SetWebViewClient(handler);
			ANWebChromeClient chromeClient = new ANWebChromeClient();
			ionicView.SetWebChromeClient(chromeClient);
			// Clearing the cache on each setup makes the bundled pages reload from disk.
			ionicView.ClearCache(true);
			// Opens the master dashboard when no tenant is chosen, otherwise the tenant dashboard,
			// both from the local bundle.
			if (AppC.tenUtil.CurrentTenant == null)
			{
				ionicView.LoadUrl("file://" + ionicPath + "/zalvemex/live/index.html#/MasterDashboard");
			}
			else
			{
				ionicView.LoadUrl("file://" + ionicPath + "/zalvemex/live/index.html#/TenantDashboard");
			}
			ionicView.BringToFront();
		}

		/// <summary>
		/// Opens a login or other page in a separate web view over the dashboard. Asking for the
		/// URL already shown does nothing.
		/// </summary>
		public void CreateNewView(string url)
		{
			if (subView?.Url == url)
				return;

			DestroySubView();

#if DEBUG
			if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
			{
				WebView.SetWebContentsDebuggingEnabled(true);
			}
#endif

			subView = new WebView(ApplicationContext);
			subView.Settings.JavaScriptEnabled = true;

			subView.Settings.JavaScriptCanOpenWindowsAutomatically = true;
			subView.Settings.DomStorageEnabled = true;
			subView.Settings.SetPluginState(WebSettings.PluginState.On);
#pragma warning disable CS0618 // Type or member is obsolete
			subView.Settings.SetLayoutAlgorithm(WebSettings.LayoutAlgorithm.SingleColumn);
#pragma warning restore CS0618 // Type or member is obsolete
			subView.Settings.UseWideViewPort = true;
			subView.Settings.LoadWithOverviewMode = true;
			subView.Settings.LoadsImagesAutomatically = true;
			subView.Settings.SetSupportMultipleWindows(true);
			subView.Settings.SetAppCacheEnabled(false); //AP2-973: If the cache is enabled and it Store a value in local storage, and then remove the app from the notification toolbar, then go back to the app, the value return to the app with the back() method is the value saved in the cache.

			// The true flag marks this handler as the sub-view's, separate from the main view's
			// handler.
			subHandler = new IonicInterceptHandler(this, subView, true);

			subView.SetWebViewClient(subHandler);
			// Takes the dashboard's layout so the sub-view covers the same area.
			subView.LayoutParameters = ionicView.LayoutParameters;
			subView.Settings.CacheMode = CacheModes.NoCache;
			subView.ClearCache(true);
			subView.ClearHistory();
			subView.ClearFormData();

			ANWebChromeClient chromeClient = new ANWebChromeClient();
			chromeClient.SetUpProgressBar(progressBar);
			subView.SetWebChromeClient(chromeClient);
			root.AddView(subView);

			subView.LoadUrl(url);

			progressBar.Visibility = ViewStates.Visible;
			ionicView.Visibility = ViewStates.Invisible;
			subView.Visibility = ViewStates.Visible;

			progressBar.BringToFront();

		}


		/// <summary>
		/// Removes the view from the layout before tearing it down. Blanking it and pausing it
		/// stops any page work before Destroy.
		/// </summary>
		void DestroySubView()
		{
			if (subView == null)
				return;

			root.RemoveView(subView);

			subView.RemoveAllViews();
			subView.ClearHistory();
			subView.ClearCache(true);
			subView.LoadUrl("about:blank");
			subView.OnPause();
			subView.RemoveAllViews();
			subView.Destroy();
			subView = null;
		}

		public WebView GetWebView()
		{
			return ionicView;
		}

		/// <summary>
		/// Returns a login result from the sub-view to the dashboard and closes the sub-view.
		/// </summary>
		public void PassValueToMain(string data)
		{
			progressBar.Visibility = ViewStates.Gone;

			// Cookies are cleared through the sub-view's handler before the view is destroyed.
			subHandler.ClearCookies();

			ionicView.Visibility = ViewStates.Visible;

			DestroySubView();

			// The value is JSON-encoded so quotes in it cannot break out of the script. A null
			// value is stored as an empty string.
			ionicView.EvaluateJavascript("sessionStorage.setItem('code', " + JsonConvert.SerializeObject(data ?? string.Empty) + ")", null);
		}

		#region AppCenter
		public void ShowTenantAlert(string title, string message)
		{
			Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);
			builder.SetTitle(title);
			builder.SetMessage(message);
			builder.SetPositiveButton("OK", (s, c) =>
			{
				builder.Dispose();
			});
			builder.Show();
		}
		#endregion

		public void ShowHideNetwork()
		{
			internetLabel.Visibility = TestConnection() ? ViewStates.Gone : ViewStates.Visible;
		}

		bool TestConnection()
		{
			try
			{
				// Any connection counts, even one that is not yet usable. A failed lookup is
				// treated as offline.
				NetworkInfo activeConnection = ((ConnectivityManager)GetSystemService(ConnectivityService)).ActiveNetworkInfo;
				return (activeConnection != null);
			}
			catch
			{
				return false;
			}
		}
	}
}
