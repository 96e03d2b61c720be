// Stand-in for the phone itself (not part of Android's API): the app's folder, a data folder, a
// network switch, installed apps, permission states and one UI thread with a message loop. It
// renders nothing; every thing the app asks of the phone is recorded as an event "[kind] text".
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;

namespace Android
{
    public class Device
    {
        public static Device Current { get; private set; }

        public string AppFolder { get; }
        public string DataFolder { get; }
        public Assembly App { get; }
        public bool Online { get; set; } = true;
        public bool NotificationsEnabled { get; set; } = true;
        /// <summary>Other apps, as "package/activity", answered by QueryIntentActivities.</summary>
        public List<string> InstalledApps { get; } = new List<string>();
        public HashSet<string> GrantedPermissions { get; } = new HashSet<string>();
        public HashSet<string> RationalePermissions { get; } = new HashSet<string>();
        public string LaunchUri { get; private set; }
        public AlertDialog LastDialog { get; internal set; }
        internal Notification LastNotification { get; set; }
        /// <summary>The phone's one locale: the app's resources and its culture calls both see it.</summary>
        public Java.Util.Locale Locale { get; } = new Java.Util.Locale("en", "US");

        public event Action<string> EventRecorded;
        readonly List<string> _events = new List<string>();
        internal readonly List<Activity> Activities = new List<Activity>();

        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        readonly Thread _ui;
        DateTime _lastEvent = DateTime.UtcNow;
        int _busy;

        public Device(Assembly app, string appFolder, string dataFolder)
        {
            App = app;
            AppFolder = Path.GetFullPath(appFolder);
            DataFolder = Path.GetFullPath(dataFolder);
            // HOME is the data folder; .NET takes Environment.SpecialFolder.Personal as HOME/Documents.
            Directory.CreateDirectory(Path.Combine(DataFolder, "Documents"));
            Environment.SetEnvironmentVariable("HOME", DataFolder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(DataFolder, ".config"));
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo(Locale.Language + "-" + Locale.Country);
            Current = this;
            Application.Context = new Application();
            _ui = new Thread(Loop) { IsBackground = true, Name = "main" };
            _ui.Start();
        }

        public IReadOnlyList<string> Events { get { lock (_events) return _events.ToList(); } }

        public void Record(string kind, string text)
        {
            var line = "[" + kind + "] " + text.Replace("\r", "").Replace("\n", " ");
            lock (_events)
            {
                _events.Add(line);
                _lastEvent = DateTime.UtcNow;
            }
            EventRecorded?.Invoke(line);
        }

        #region UI thread
        class UiContext : SynchronizationContext
        {
            readonly Device _device;
            public UiContext(Device device) { _device = device; }
            public override void Post(SendOrPostCallback d, object state) => _device.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => _device.Run(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new UiContext(this));
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Crash(e);
                }
                finally
                {
                    Interlocked.Decrement(ref _busy);
                }
            }
        }

        /// <summary>An exception the app does not catch: the runtime raises it to the app's handlers, then it is recorded.</summary>
        void Crash(Exception e)
        {
            Runtime.AndroidEnvironment.Raise(e);
            Record("crash", e.GetType().Name + ": " + e.Message);
        }

        public bool IsUiThread => Thread.CurrentThread == _ui;

        public void Post(Action action)
        {
            Interlocked.Increment(ref _busy);
            _queue.Add(action);
        }

        public void PostDelayed(Action action, long delayMillis)
        {
            System.Threading.Tasks.Task.Delay((int)delayMillis).ContinueWith(_ => Post(action));
        }

        /// <summary>Runs the action on the UI thread and waits for it.</summary>
        public void Run(Action action)
        {
            if (IsUiThread)
            {
                action();
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Exception error = null;
                Post(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
                if (error != null)
                    throw error;
            }
        }

        /// <summary>Waits until the UI queue is empty and no event came for quietMillis.</summary>
        public void WaitIdle(int quietMillis = 400, int maxMillis = 20000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(maxMillis);
            while (DateTime.UtcNow < end)
            {
                Thread.Sleep(50);
                DateTime last;
                lock (_events) last = _lastEvent;
                // A no-history screen on top (a splash) is still on its way to the next one.
                var top = TopActivity;
                if (Volatile.Read(ref _busy) == 0 && (DateTime.UtcNow - last).TotalMilliseconds >= quietMillis
                    && top?.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory != true)
                    return;
            }
        }
        #endregion

        #region Activities
        public Activity TopActivity { get { lock (Activities) return Activities.LastOrDefault(a => !a.IsFinishing); } }

        /// <summary>Launches the activity marked MainLauncher, as the home screen or a link does.</summary>
        public void Launch(string uri = null)
        {
            Post(() =>
            {
                foreach (var a in RunningActivities())
                    a.PerformFinish(false);
                LaunchUri = uri;
                Record("launch", uri ?? "");
                DeliverToken();
                var launcher = App.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                var intent = new Intent(Application.Context, launcher);
                if (uri != null)
                {
                    intent.SetAction(Intent.ActionView);
                    intent.SetData(Net.Uri.Parse(uri));
                }
                Create(intent);
            });
        }

        List<Activity> RunningActivities() { lock (Activities) return Activities.Where(a => !a.IsFinishing).ToList(); }

        internal void Create(Intent intent)
        {
            // ClearTop: an instance of the same screen already running goes, with all above it.
            var running = RunningActivities();
            var same = running.FindIndex(a => a.GetType() == intent.ComponentType);
            if (intent.Flags.HasFlag(ActivityFlags.ClearTop) && same >= 0)
                foreach (var a in running.Skip(same))
                    a.PerformFinish(false);
            // ClearTask with NewTask: every screen of the task goes.
            if (intent.Flags.HasFlag(ActivityFlags.ClearTask | ActivityFlags.NewTask))
                foreach (var a in running)
                    a.PerformFinish(false);
            var activity = (Activity)Activator.CreateInstance(intent.ComponentType);
            activity.Intent = intent;
            lock (Activities) Activities.Add(activity);
            Record("activity", intent.ComponentType.Name + intent.DescribeExtras());
            activity.PerformCreate();
        }

        internal void Remove(Activity activity)
        {
            lock (Activities) Activities.Remove(activity);
        }

        public void Back() => Post(() => TopActivity?.OnBackPressed());

        /// <summary>
        /// Ends the app's run as a process end does: every activity goes, and no static field of the
        /// app holds one any more; the process (this one) stays.
        /// </summary>
        public void Exit(int status)
        {
            Record("exit", status.ToString());
            foreach (var a in RunningActivities())
                a.PerformFinish(false);
            foreach (var field in App.GetTypes().SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
                if (typeof(Activity).IsAssignableFrom(field.FieldType))
                    field.SetValue(null, null);
        }
        #endregion

        #region Firebase
        string Token
        {
            get
            {
                var file = Path.Combine(DataFolder, "fcm_token");
                if (!File.Exists(file))
                    File.WriteAllText(file, "fcm-" + Guid.NewGuid().ToString("N"));
                return File.ReadAllText(file);
            }
        }

        T NewService<T>() where T : class
        {
            var type = App.GetTypes().FirstOrDefault(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract);
            return type == null ? null : (T)Activator.CreateInstance(type);
        }

        void DeliverToken()
        {
            Firebase.Iid.FirebaseInstanceId.Instance.Token = Token;
            NewService<Firebase.Messaging.FirebaseMessagingService>()?.OnNewToken(Token);
            NewService<Firebase.Iid.FirebaseInstanceIdService>()?.OnTokenRefresh();
        }

        /// <summary>A push arrives from Firebase, on a worker thread as on the phone.</summary>
        public void Push(IDictionary<string, string> data)
        {
            Record("push", string.Join(" ", data.Select(kv => kv.Key + "=" + kv.Value)));
            var service = NewService<Firebase.Messaging.FirebaseMessagingService>();
            var message = new Firebase.Messaging.RemoteMessage(data);
            System.Threading.Tasks.Task.Run(() =>
            {
                try { service.OnMessageReceived(message); }
                catch (Exception e) { Crash(e); }
            });
        }

        /// <summary>The user taps the last notification; one set to cancel itself is gone then.</summary>
        public void TapNotification() => Post(() =>
        {
            var notification = LastNotification;
            if (notification?.AutoCancel == true)
                LastNotification = null;
            notification?.ContentIntent?.Send();
        });
        #endregion

        #region Web views
        /// <summary>
        /// The visible web view of the top activity (or the one with that id) navigates; with no
        /// URL the view with that id is tapped (a refresh layout is pulled down).
        /// </summary>
        public void Tap(string url, string viewId = null)
        {
            Post(() =>
            {
                if (url == null)
                {
                    var target = TopActivity?.Views().LastOrDefault(v => v.IdName == viewId);
                    Record("tap", viewId + (target == null ? " not found" : ""));
                    if (target is AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout refresher)
                        refresher.PerformRefresh();
                    else
                        target?.PerformClick();
                    return;
                }
                var view = TopActivity?.Views().OfType<Webkit.WebView>().LastOrDefault(v => viewId == null ? v.Visibility == Views.ViewStates.Visible : v.IdName == viewId);
                if (view == null)
                {
                    Record("tap", "no web view for " + url);
                    return;
                }
                view.Navigate(url);
            });
        }
        #endregion

        #region Resources
        Type ResourceClass(string nested)
        {
            var attr = App.GetCustomAttribute<Runtime.ResourceDesignerAttribute>();
            return App.GetType(attr.FullName + "+" + nested);
        }

        /// <summary>The name of a resource id, looked up in the app's Resource class.</summary>
        internal string ResourceName(string kind, int id)
        {
            var field = ResourceClass(kind)?.GetFields().FirstOrDefault(f => f.IsLiteral && (int)f.GetRawConstantValue() == id);
            return field?.Name;
        }

        internal int ResourceId(string kind, string name)
        {
            var field = ResourceClass(kind)?.GetField(name);
            return field == null ? 0 : (int)field.GetRawConstantValue();
        }

        public string GetString(int id)
        {
            if (id == Resource.String.Ok)
                return "OK";
            return GetString(ResourceName("String", id));
        }

        internal string GetString(string name)
        {
            var doc = System.Xml.Linq.XDocument.Load(Path.Combine(AppFolder, "Resources/values/strings.xml"));
            var s = doc.Root.Elements("string").FirstOrDefault(e => (string)e.Attribute("name") == name);
            if (s == null)
                throw new Content.Res.Resources.NotFoundException(name);
            return s.Value.Replace("\\'", "'").Replace("\\\"", "\"");
        }

        internal System.Xml.Linq.XElement Manifest()
        {
            return System.Xml.Linq.XDocument.Load(Path.Combine(AppFolder, "AndroidManifest.xml")).Root;
        }
        #endregion
    }
}
