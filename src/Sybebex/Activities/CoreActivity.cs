/*
 * This is the launcher splash screen. It records tracking events, starts Branch, and then hands
 * control to the Branch callbacks. A resolved session calls Init, which works out the current
 * tenant from the link data and then calls LoadSplashAndCheckForUpdates. An error falls straight
 * to checkForUpdates. The update check seeds the live Ionic folder from bundled assets when that
 * folder is missing and downloads updates when a network is present. It then calls loadView, which
 * starts the next activity and closes this one. Background work is collected in _tasks, and
 * _updated stops a new Init while a check is running.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using AndroidX.AppCompat.App;
using AlriRo;
using AlriRo.TelmeZa;
using AlriRo.TelmeZa.Tables;
using AlriRo.API;
using AlriRo.AppInfo;
using AlriRo.PeristentLayer;
using BranchXamarinSDK;
using IonicClientApp.ShareLib.Core;
using GaldaLin.TouchApp.Viewer.Ionic;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Sybebex.Activities
{
    /// <summary>
    /// NoHistory with SingleTask keeps the splash out of the back stack. The intent filter lets
    /// browsable VIEW links with host "open" and the DataScheme value launch this activity.
    /// </summary>
    [Activity(Theme = "@style/SplashTheme", MainLauncher = true, NoHistory = true, Icon = "@drawable/icon", Exported = true, LaunchMode = LaunchMode.SingleTask)]
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
             Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable },
             DataHost = "open",
             DataScheme = "@PACKAGE_NAME@")]
    public class CoreActivity : AppCompatActivity, IBranchSessionInterface
    {
        ProgressBar progressBar_Total;
        TextView progressText;
        ImageView splashImg;

        // Init sets this flag only when it switches to a different tenant. loadView then adds the
        // "Roll Up" extra to the next intent.
        bool _rollUp;
        // This is the app's personal folder. It is the root for zalvemex/live, zalvemex/temp and
        // the per-tenant splash folders.
        readonly string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
        // The flag starts true. checkForUpdates sets it to false and loadView sets it back to
        // true. While it is false, InitSessionComplete starts no new Init.
        bool _updated = true;
        Task _initTask;
        // A concurrent bag is used because tasks are added both from the UI thread and from
        // thread-pool work such as Init.
        System.Collections.Concurrent.ConcurrentBag<Task> _tasks = new System.Collections.Concurrent.ConcurrentBag<Task>();
        readonly object _lock = new object();
        // When true, loadView starts no activity unless the downloader found updates. It still
        // finishes this activity.
        bool skipLoadingASide;
        private const string TAG = "BranchIO";
        public CoreActivity() : base()
        {
            V("ctor");
        }
        private static void V(string message, params object[] args) 
            => TraceLog.Verbose(TAG, message, args);
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            V("ON Create CoreActivity before is task root");
            // A second launch into an existing task finishes at once, so only the root instance
            // goes on to run the flow.
            if (!IsTaskRoot)
            {
                Finish();
                return;
            }
            // The "flip" setting is reset to false on every root launch.
            PersistentLayer.Instance.Edit().PutBool("flip", false).Commit();
            V("!!!-- ON Create CoreActivity -- !!");
            SetContentView(Resource.Layout.splash_view);
            RequestedOrientation = ScreenOrientation.Portrait;

            splashImg = FindViewById<ImageView>(Resource.Id.imgIcon);
            progressBar_Total = FindViewById<ProgressBar>(Resource.Id.progressBar_Total);
            progressText = FindViewById<TextView>(Resource.Id.progressText);
            V("!!!-- START : ANALYTICS TRACKING -- !!");
            string deviceId = Build.Serial;
            var connectiviyMan = GetSystemService(ConnectivityService) as Android.Net.ConnectivityManager;
            var activeConnection = connectiviyMan.ActiveNetworkInfo;
            // App info is refreshed only when a network is active. Without one, the cached info is
            // used below.
            if (activeConnection != null)
            {
                AppC.core.UpdateAppInfo();
            }

            //Firstload once per device
            if (!PersistentLayer.Instance.GetBool("First Load", false))
            {
                // The domain and app id dimensions are set just before the first-load event is
                // sent.
                AppC.Analytics.SetCustomDimension((int)CustomDimensionFlags.Domain, AppC.core.BuildInfoData.Domain);
                AppC.Analytics.SetCustomDimension((int)CustomDimensionFlags.AppId, AppC.core.CurrentAppInfo.AppId.ToString());
                V("App downloaded for the first time");
                AppC.Analytics.SendEvent("App Downloaded", "First Load",
                        AppC.core.CurrentAppInfo.AppId.ToString());
                // The tracking call is not awaited here. It joins _tasks and is awaited at the end
                // of OnCreate.
                _tasks.Add(ANTrackingAPI.RegisterANTrackingEvent("App Downloaded", "Android",
                    deviceId, "App Downloaded", "First Load", AppC.core.CurrentAppInfo.AppId.ToString()));
                // The flag is written after the first-load events are queued, so later launches
                // skip this whole block.
                PersistentLayer.Instance.Edit().PutBool("First Load", true).Commit();
            }
            V("!!!-- END : ANALYTICS TRACKING -- !!");
            V("!!!-- START : BRANCH INIT -- !!");
            // A "sessions" event is queued on every root launch.
            _tasks.Add(ANTrackingAPI.RegisterANTrackingEvent("sessions", "Android", deviceId, "sessions", "none", "none"));
            BranchInit();
            // ToArray takes a snapshot, so tasks added later by the Branch callbacks are not
            // awaited here.
            await Task.WhenAll(_tasks.ToArray());
        }

        // Makes sure a live Ionic folder exists, then either loads the view at once when offline
        // or runs the downloader. loadView is called from its UpdateComplete event.
        async Task checkForUpdates(bool skipIfNoUpdates = false)
        {
            // This marks an update as in progress until loadView runs. InitSessionComplete checks
            // it.
            _updated = false;
            skipLoadingASide = skipIfNoUpdates;
            string url = PersistentLayer.Instance.GetString("Ionic Resource Url", null);
            bool _clear = PersistentLayer.Instance.GetBool("Ionic Clear", false);
            DirectoryInfo outside = new DirectoryInfo(path + "/zalvemex/live");
            DirectoryInfo temp = new DirectoryInfo(path + "/zalvemex/temp");
            FileInfo versionFile = new FileInfo(Path.Combine(outside.FullName, "version.txt"));

            // A stored "Ionic Resource Url" wins. An empty or whitespace value falls back to the
            // fixed version URL.
            string _url = !string.IsNullOrWhiteSpace(url) ? url :
                "https://releases.example/phase3/PROD/SampleBrand/version.txt";

            var downloader = new IonicDownloader(outside, temp, versionFile, _url);
            // "Ionic Clear" acts once. It wipes the live folder and removes the key, so the block
            // below reseeds the folder from assets on this same run.
            if (_clear)
            {
                if (outside.Exists)
                    outside.Delete(recursive: true);
                PersistentLayer.Instance.Edit().RemoveKey("Ionic Clear").Commit();
            }
            V("Outside directory exists check");
            // On a first run, or after a clear, the bundled assets are copied into a temporary
            // Ionic folder under DataPath. That folder is given to the downloader and then
            // deleted.
            if (!outside.Exists)
            {
                V("Live Directory does not exist");
                var bundle_Files = GetBundleFiles("baseFiles/Ionic");
                DirectoryInfo tempDir = new DirectoryInfo(Path.Combine(AppC.core.DataPath, "Ionic"));
                if (!tempDir.Exists)
                    tempDir.Create();
                foreach (var name in await bundle_Files)
                {
                    // The asset prefix is stripped. For example, "baseFiles/Ionic/css/app.css"
                    // becomes "css/app.css", so the subfolder "css" is created under tempDir
                    // before the copy.
                    string file_V2_loc = name.Replace("baseFiles/Ionic/", string.Empty);
                    FileInfo file = new FileInfo(tempDir + "/" + file_V2_loc);
                    var dir = Path.GetDirectoryName(file_V2_loc);
                    if (!string.IsNullOrWhiteSpace(dir))
                    {
                        var exDest = new DirectoryInfo(Path.Combine(tempDir.FullName, dir));
                        if (!exDest.Exists)
                            exDest.Create();
                    }

                    if (file.Exists)
                        file.Delete();

                    using Stream stream = Assets.Open(name);
                    using (FileStream dest = File.Create(file.FullName))
                        await stream.CopyToAsync(dest);
                }

                // The copied folder must be handed over before tempDir.Delete removes it.
                downloader.MoveToLiveIfNotExist(tempDir);
                tempDir.Delete(true);

                RunOnUiThread(() => progressText.Text = GetString(Resource.String.promptForUpgrade));
            }
            else
            {
                V("Live directory exists");
                RunOnUiThread(() => progressText.Text = GetString(Resource.String.appLoading));
            }

            var connectiviyMan = (GetSystemService(ConnectivityService) as Android.Net.ConnectivityManager);
            var activeConnection = connectiviyMan.ActiveNetworkInfo;

            // When offline, loadView runs at once with hasUpdates false. If skipLoadingASide is
            // true, this only finishes the activity.
            if (activeConnection == null)
            {
                loadView();
                return;
            }

            var handle = CreateHandler();
            // The handler is attached before DoUpdate, so the downloader's completion leads to
            // loadView with its HasUpdates result.
            downloader.UpdateComplete += (sender, e)
              =>
            {
                loadView(hasUpdates: downloader.HasUpdates);
            };
            await downloader.DoUpdate(handle);
        }

        // Chooses and starts the next activity, then always finishes the splash. It also sets
        // _updated back to true.
        protected void loadView(bool hasUpdates = false)
        {
            this._updated = true;

            
            try
            {
                // For example, when skipLoadingASide is true and hasUpdates is false, nothing
                // starts and the finally block only calls Finish.
                if (!skipLoadingASide || hasUpdates)
                {
                    // MainActivity is chosen when there is no current tenant or when the app
                    // enables tenant Ionic. Otherwise BSideWeb is chosen.
                    var activityType = AppC.tenUtil.CurrentTenant == null || AppC.core.CurrentAppInfo.EnableTenantIonic
                        ? typeof(MainActivity)
                        : typeof(Activities.BSideWeb);


                    var type = activityType.Name;
                    V("!!!-- START : [loadView] Loading " + type + " -- !!");
                    var next = new Android.Content.Intent(this, activityType);
                    next.AddFlags(Android.Content.ActivityFlags.NoUserAction);
                    if (_rollUp)
                        next.PutExtra("Roll Up", true);

                    // The custom URL is read before the UI post. On the MainActivity path it opens
                    // ASideWeb on top, carrying the url.
                    var customUrl = PersistentLayer.Instance.GetString("Custom Url", null);
                    RunOnUiThread(() =>
                    {
                        this.StartActivity(next);

                        if (activityType == typeof(MainActivity) &&
                            !string.IsNullOrWhiteSpace(customUrl))
                        {
                            var intent = new Android.Content.Intent(this, typeof(Activities.ASideWeb));
                            intent.PutExtra("url", customUrl);
                            this.StartActivity(intent);
                            V("!!!-- START : [customURL] Loading {0} -- !!", customUrl);
                        }
                        
                    });
                    V("!!!-- END : [loadView] Loading " + type + " -- !!");
                }

            }
            catch (Exception ex)
            {
                TraceLog.Unexpected(TAG, ex, "loadView");
            }
            finally
            {
                // Finish runs in finally, so the splash closes even when starting the next
                // activity throws.
                Finish();
            }
        }

        // Builds the progress reporter passed to DoUpdate. Each report updates the bar and maps
        // known messages to localized strings.
        private Progress<DownloadBytesProgress> CreateHandler()
        {
            var _progress = new Progress<DownloadBytesProgress>();
            _progress.ProgressChanged += (s, args) =>
                {
                    // RunOnUiThread keeps the view changes on the UI thread whichever thread
                    // raises ProgressChanged.
                    RunOnUiThread(() =>
                    {
                        progressBar_Total.Max = args.TotalDownloadCount;
                        progressBar_Total.Progress = args.CurrentDownloadPos;
                        if (!string.IsNullOrWhiteSpace(args.Message))
                        {
                            // "Starting App" is matched case-sensitively. "checking file" is
                            // matched after ToLower. Any other text is shown as it is, and an
                            // empty message shows the downloading string.
                            if (args.Message.Contains("Starting App"))
                                progressText.Text = GetString(Resource.String.appStarting);
                            else if (args.Message.ToLower().Contains("checking file"))
                                progressText.Text = GetString(Resource.String.checkingForUpdat);
                            else
                                progressText.Text = args.Message;
                        }
                        else
                            progressText.Text = GetString(Resource.String.downloadingFiles);

                    });
                };
            return _progress;
        }



        // Recursively lists the asset files under a path. Entries without an extension are treated
        // as folders. For example, "baseFiles/Ionic" containing "index.html" and "css" yields
        // "baseFiles/Ionic/index.html" plus whatever the call on "baseFiles/Ionic/css" returns.
        private async Task<List<string>> GetBundleFiles(string path)
        {
            string[] files = await Assets.ListAsync(path);
            List<string> fileNames = new List<string>();
            foreach (var file in files)
            {
                var ext = Path.GetExtension(file);
                if (string.IsNullOrWhiteSpace(ext))
                    fileNames.AddRange(await GetBundleFiles(path + "/" + file));
                else
                    fileNames.Add(Path.Combine(path, file));
            }
            return fileNames;
        }

        // Shows the tenant's splash image when a tenant is current, or the default drawable
        // otherwise. It then reveals the progress widgets.
        async Task LoadSplash()
        {
            V("!!!-- START : [LoadSplash] Loading Splash -- !!");
            if (AppC.tenUtil.CurrentTenant != null)
            {
                TelmeZaUnitOfWork work = new TelmeZaUnitOfWork();
                var tenant = await ANAPI.FetchTenantAsync(AppC.core.CurrentAppInfo.AppId, AppC.tenUtil.CurrentTenant.Id);
                // A fetched tenant keeps the local Notify value before it is stored. If the fetch
                // returns null, the cached tenant is used instead.
                if (tenant != null)
                {
                    tenant.Notify = AppC.tenUtil.CurrentTenant.Notify;
                    InsertTenant(tenant);
                }
                else
                    tenant = AppC.tenUtil.CurrentTenant;
                FileManagerUtility fileMan = new FileManagerUtility();
                //Pull tenant image from DB

                //Check if tenant image exists. IF NOT DB entry exists download OW pull from DB
               var existingFile =  work.FileManager.Get(a => a.FileUrl == tenant.SplashUrl);

                // The splash is stored in a folder named by the tenant id under path, which is
                // created on demand.
                DirectoryInfo ionicDir = new DirectoryInfo(Path.Combine(path, AppC.tenUtil.CurrentTenant.Id.ToString()));
                if (!ionicDir.Exists)
                    ionicDir.Create();

                // A download happens only when no file record has this splash URL. The image is
                // then opened by that same URL.
                if (existingFile == null)
                {
                    await fileMan.DownloadFile(tenant.SplashUrl, (ionicDir).FullName, FileType.TenantSplashImage);
                }

                var splashImage = fileMan.OpenImage(a => a.FileUrl == tenant.SplashUrl);

                RunOnUiThread(() =>
                {
                    splashImg.SetImageBitmap(splashImage);                   
                });
            }
            else
            {
                RunOnUiThread(() => splashImg.SetBackgroundResource(Resource.Drawable.splash));
            }
            // The progress bar and text become visible only after the splash is set.
            RunOnUiThread(() =>
            {
                progressBar_Total.Visibility = Android.Views.ViewStates.Visible;
                progressText.Visibility = Android.Views.ViewStates.Visible;
            });
            V("!!!-- END : [LoadSplash] Loading Splash -- !!");
        }

        // Without a Branch key, the method returns before BranchAndroid.Init and logs an error.
        private void BranchInit()
        {
            BranchAndroid.GetAutoInstance(ApplicationContext);
            var branchKey = AppC.core.BuildInfoData.BranchAPIKey;
            TraceLog.Verbose(TAG, "initializing branch");
            if (string.IsNullOrWhiteSpace(branchKey))
            {
                TraceLog.Error(TAG, "APP BUILT WITHOUT BRANCH API KEY");
                return;
            }
            BranchAndroid.Init(this, branchKey, this);
            V("!!!-- END : BRANCH INIT -- !!");
        }

        // This Branch callback runs when the session starts.
        public void InitSessionComplete(Dictionary<string, object> data)
        {
            TraceLog.Verbose(TAG, "Branch Session Init");

            // A non-root instance finishes and runs the update check with skip set to true. The
            // next activity then starts only if updates are found.
            if (!IsTaskRoot)
            {
                this.Finish();
                _tasks.Add(Task.Run(() => checkForUpdates(true)));
                return;
            }

            // While a check started by checkForUpdates is in progress, this callback starts no new
            // Init.
            if (!_updated)
                return;
            //split Tenant from app + add
            _initTask = Task.Run(() => Init(data));
        }

        // Favorites are a comma-terminated id list. The leading comma makes the match exact. For
        // example, with "12,3,", adding "3" is skipped, and adding "2" gives "12,3,2,".
        public void AddFavorite(string data)
        {
            var existing = PersistentLayer.Instance.GetString("Favorite Tenants", string.Empty);
            if (!("," + existing).Contains("," + data + ","))
            {
                existing += data + ",";
                PersistentLayer.Instance.Edit().PutString("Favorite Tenants", existing).Commit();
            }
        }

        // After a Branch error, the full update check runs with skip set to false, so a view is
        // still loaded.
        public void SessionRequestError(BranchError error)
        {
            TraceLog.Error(TAG, "Branch.io Error - {0}", error.ErrorMessage);
            //Don't care about branch errors anymore
            TraceLog.Verbose(TAG, "Branch error checking for updates");
            _tasks.Add(Task.Run(() => checkForUpdates(false)));
        }

        public void InsertTenant(Tenant t)
        {
            // The lock serializes tenant writes, which come from both LoadSplash and Init on
            // background threads.
            lock (_lock)
            {
                TelmeZaUnitOfWork work = new TelmeZaUnitOfWork();
                work.Tenant.InsertOrReplace(t);
            }
        }

        // Resolves which tenant to show from the Branch data, sets the View dimension, and then
        // starts loading.
        async Task Init(Dictionary<string, object> data)
        {
            // A negative id means the link added no tenant, and the current tenant is checked
            // again below.
            int tenantID = await AppC.tenUtil.AddTenantFromBranchLink(data);
            if (tenantID < 0)
            {
                //Only occurs when. . .
                //Branch Application is restarting (likely on the go backgorund or return from a push message that was not cancelled)
                //If App is Partially Locked down and a custom user link is clicked
                var currT = AppC.tenUtil.CurrentTenant;
                if (currT == null)
                {
                    AppC.Analytics.SetCustomDimension((int)CustomDimensionFlags.View, "Corporate View");
                    LoadSplashAndCheckForUpdates();
                    return;
                }
                TraceLog.Verbose(TAG, $"Current tenant Id {currT.Id}");
                var t = await ANAPI.FetchTenantAsync(AppC.core.CurrentAppInfo.AppId, currT.Id);
                if (t == null)
                {
                    //Network Error or Tenant not available anymore to the App
                    AppC.Analytics.SetCustomDimension((int)CustomDimensionFlags.View, "Corporate View");
                    // When the stored tenant can't be fetched, it is unsubscribed and its key
                    // removed, so the next launch starts in the corporate view.
                    if (PersistentLayer.Instance.HasKey("current tenant"))
                    {
                        var ct = PersistentLayer.Instance.GetInt("current tenant", 0);
                        //Remove App from tenant
                        AppC.tenUtil.UnsubscribeTenant(ct);
                        PersistentLayer.Instance.Edit().RemoveKey("current tenant").Commit();
                    }
                    LoadSplashAndCheckForUpdates();
                    return;
                }
                else if (currT.Id == t.Id)
                {
                    AppC.Analytics.SetCustomDimension((int)CustomDimensionFlags.View, "Customer View");
                    LoadSplashAndCheckForUpdates();
                    return;
                }

                //Acount for Custom Tenant Page
                //A partially locked down app with a custom user link (not branch)
                AppC.tenUtil.UnsubscribeTenant(currT.Id);
                t.Notify = true;
                InsertTenant(t);
                AppC.Analytics.SetCustomDimension((int)CustomDimensionFlags.View, "Customer View");
                PersistentLayer.Instance.Edit().PutInt("current tenant", t.Id).Commit();
                _rollUp = true;
                tenantID = t.Id;
            }
            else
            {
                // A non-negative id means the link added a tenant. That tenant is tracked as
                // downloaded.
                AppC.Analytics.SendEvent("Tenant Downloaded", "First Load",
                    tenantID.ToString());
                var deviceId = Build.Serial;
                _tasks.Add(ANTrackingAPI.RegisterANTrackingEvent("Tenant Downloaded", "Android",
                    deviceId, "Tenant Downloaded", "First Load", tenantID.ToString()));
                TraceLog.Verbose(TAG, "Branch Link to: {0}", tenantID);
            }
            // Push registration uses the notify list, which now includes the resolved tenant. The
            // tenant is also added to favorites.
            _tasks.Add(Push.FcmAzure.RegisterAzureAsync(this, AppC.tenUtil.NotifyList()));
            AddFavorite(tenantID.ToString());
            LoadSplashAndCheckForUpdates();
        }


        // The splash load and the update check start together, and both tasks join _tasks.
        void LoadSplashAndCheckForUpdates()
        {
            _tasks.Add(LoadSplash());
            _tasks.Add(checkForUpdates(false));
            
        }
    }
}
