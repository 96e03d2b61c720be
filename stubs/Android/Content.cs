// Stand-in for Android.Content, Android.Content.PM and Android.Content.Res: contexts, intents,
// preferences kept as files in the device's data folder, the package manager and assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
    public enum FileCreationMode { Private = 0 }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000, ClearTop = 0x4000000, ClearTask = 0x8000, NoHistory = 0x40000000,
        NewDocument = 0x80000, MultipleTask = 0x8000000, TaskOnHome = 0x4000, NoUserAction = 0x40000
    }

    public class ActivityNotFoundException : Exception { }

    public class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";
        public const string NotificationService = "notification";

        public virtual Context ApplicationContext => Application.Context;
        public string PackageName => (string)Device.Current.Manifest().Attribute("package");
        public PackageManager PackageManager => new PackageManager();
        public AssetManager Assets => new AssetManager();
        public Resources Resources => new Resources();

        public string GetString(int resId) => Device.Current.GetString(resId);

        public object GetSystemService(string name)
        {
            switch (name)
            {
                case ConnectivityService: return new Net.ConnectivityManager();
                case NotificationService: return new NotificationManager();
                // Only the connectivity and notification services exist here; every other name
                // gives null, and each call returns a new manager object.
                default: return null;
            }
        }

        public Java.IO.File GetDir(string name, FileCreationMode mode)
        {
            var dir = Path.Combine(Device.Current.DataFolder, "app_" + name);
            Directory.CreateDirectory(dir);
            return new Java.IO.File(dir);
        }

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Open(name);

        /// <summary>
        /// The app's own activities start on the UI thread; other apps' intents are recorded. As on a
        /// phone, a context that is not an activity starts one only in a new task.
        /// </summary>
        public virtual void StartActivity(Intent intent)
        {
            if (!(this is App.Activity) && !intent.Flags.HasFlag(ActivityFlags.NewTask))
                throw new Util.AndroidRuntimeException("Calling startActivity() from outside of an Activity context requires the FLAG_ACTIVITY_NEW_TASK flag.");
            // An intent without a component class is only recorded, never resolved against
            // installed apps, so this method never throws ActivityNotFoundException as Android
            // can.
            if (intent.ComponentType != null)
                Device.Current.Post(() => Device.Current.Create(intent));
            else
                Device.Current.Record("intent", intent.Describe());
        }

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls) { PackageName = pkg; ClassName = cls; }
        public string PackageName { get; }
        public string ClassName { get; }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        readonly List<KeyValuePair<string, object>> _extras = new List<KeyValuePair<string, object>>();

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Net.Uri uri) { Action = action; Data = uri; }
        /// <summary>
        /// The context is ignored and Component stays null, unlike Android, which sets the
        /// component from the context's package and the class.
        /// </summary>
        public Intent(Context context, Type type) { ComponentType = type; }

        public Type ComponentType { get; }
        public string Action { get; private set; }
        public Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public ComponentName Component { get; private set; }
        public string Package { get; private set; }

        Intent Put(string key, object value)
        {
            _extras.RemoveAll(kv => kv.Key == key);
            _extras.Add(new KeyValuePair<string, object>(key, value));
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, string[] value) => Put(name, value);
        public Intent PutExtra(string name, Net.Uri value) => Put(name, value);
        public Intent PutExtra(string name, Intent value) => Put(name, value);

        object Extra(string name) => _extras.FirstOrDefault(kv => kv.Key == name).Value;
        public string GetStringExtra(string name) => Extra(name) as string;
        public bool GetBooleanExtra(string name, bool defaultValue) => Extra(name) is bool b ? b : defaultValue;
        public int GetIntExtra(string name, int defaultValue) => Extra(name) is int i ? i : defaultValue;

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Net.Uri data) { Data = data; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetComponent(ComponentName component) { Component = component; return this; }
        public Intent SetPackage(string package) { Package = package; return this; }

        public static Intent CreateChooser(Intent target, string title)
        {
            return new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);
        }

        internal string DescribeExtras()
        {
            return string.Concat(_extras.Select(kv => " " + kv.Key + "=" + Describe(kv.Value)));
        }

        static string Describe(object value)
        {
            switch (value)
            {
                case string[] a: return "[" + string.Join(",", a) + "]";
                case Intent i: return "{" + i.Describe() + "}";
                default: return value?.ToString();
            }
        }

        internal string Describe()
        {
            var parts = new List<string> { Action ?? "" };
            if (Data != null) parts.Add(Data.ToString());
            if (Type != null) parts.Add("type=" + Type);
            if (Component != null) parts.Add("component=" + Component.PackageName + "/" + Component.ClassName);
            if (Package != null) parts.Add("package=" + Package);
            return string.Join(" ", parts) + DescribeExtras();
        }
    }

    public interface ISharedPreferences
    {
        int GetInt(string key, int defValue);
        long GetLong(string key, long defValue);
        string GetString(string key, string defValue);
        ICollection<string> GetStringSet(string key, ICollection<string> defValues);
        bool GetBoolean(string key, bool defValue);
        bool Contains(string key);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor Remove(string key);
        void Apply();
        bool Commit();
    }

    /// <summary>Preferences in the data folder's shared_prefs/NAME.xml, in Android's own form.</summary>
    class SharedPreferences : ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> Open_ = new Dictionary<string, SharedPreferences>();
        readonly string _file;
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        internal static SharedPreferences Open(string name)
        {
            lock (Open_)
            {
                var file = Path.Combine(Device.Current.DataFolder, "shared_prefs", name + ".xml");
                if (!Open_.TryGetValue(file, out var prefs))
                    Open_[file] = prefs = new SharedPreferences(file);
                return prefs;
            }
        }

        SharedPreferences(string file)
        {
            _file = file;
            if (!File.Exists(file))
                return;
            // Only string, int, long, boolean and set entries are read; Android also stores float
            // entries, which this stub silently drops.
            foreach (var e in XDocument.Load(file).Root.Elements())
            {
                var key = (string)e.Attribute("name");
                switch (e.Name.LocalName)
                {
                    case "string": _values[key] = e.Value; break;
                    case "int": _values[key] = (int)e.Attribute("value"); break;
                    case "long": _values[key] = (long)e.Attribute("value"); break;
                    case "boolean": _values[key] = (bool)e.Attribute("value"); break;
                    case "set": _values[key] = e.Elements().Select(s => s.Value).ToList(); break;
                }
            }
        }

        /// <summary>
        /// A stored value of another type gives the default, whereas Android throws a
        /// ClassCastException.
        /// </summary>
        T Get<T>(string key, T defValue) { lock (_values) return _values.TryGetValue(key, out var v) && v is T t ? t : defValue; }
        public int GetInt(string key, int defValue) => Get(key, defValue);
        public long GetLong(string key, long defValue) => Get(key, defValue);
        public string GetString(string key, string defValue) => Get(key, defValue);
        /// <summary>
        /// A copy is returned, so changing it never alters the stored set, while Android hands back
        /// its own instance.
        /// </summary>
        public ICollection<string> GetStringSet(string key, ICollection<string> defValues) => Get<List<string>>(key, null)?.ToList() ?? defValues;
        public bool GetBoolean(string key, bool defValue) => Get(key, defValue);
        public bool Contains(string key) { lock (_values) return _values.ContainsKey(key); }
        public ISharedPreferencesEditor Edit() => new Editor(this);

        void Write()
        {
            XElement Element(KeyValuePair<string, object> kv)
            {
                var name = new XAttribute("name", kv.Key);
                switch (kv.Value)
                {
                    case string s: return new XElement("string", name, s);
                    case int i: return new XElement("int", name, new XAttribute("value", i));
                    case long l: return new XElement("long", name, new XAttribute("value", l));
                    case bool b: return new XElement("boolean", name, new XAttribute("value", b ? "true" : "false"));
                    default: return new XElement("set", name, ((List<string>)kv.Value).Select(s => new XElement("string", s)));
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            new XDocument(new XElement("map", _values.Select(Element))).Save(_file);
        }

        class Editor : ISharedPreferencesEditor
        {
            readonly SharedPreferences _prefs;
            readonly List<Action<Dictionary<string, object>>> _changes = new List<Action<Dictionary<string, object>>>();
            public Editor(SharedPreferences prefs) { _prefs = prefs; }

            ISharedPreferencesEditor Put(string key, object value)
            {
                _changes.Add(v => { if (value == null) v.Remove(key); else v[key] = value; });
                return this;
            }

            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            public ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values) => Put(key, values?.ToList());
            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor Remove(string key) => Put(key, null);

            /// <summary>
            /// Apply writes the file at once on the calling thread, unlike Android, which commits
            /// in memory and writes to disk in the background.
            /// </summary>
            public void Apply() => Commit();

            public bool Commit()
            {
                lock (_prefs._values)
                {
                    foreach (var change in _changes)
                        change(_prefs._values);
                    _changes.Clear();
                    _prefs.Write();
                }
                // Always true: a failed write throws here instead of returning false as Android
                // does.
                return true;
            }
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Granted = 0, Denied = -1 }
    public enum ScreenOrientation { Portrait = 1 }
    public enum LaunchMode { SingleTask = 2 }

    [Flags]
    public enum ConfigChanges { Keyboard = 0x10, KeyboardHidden = 0x20, Orientation = 0x80, ScreenLayout = 0x100, ScreenSize = 0x400 }

    public class PackageInfo : Java.Lang.Object { public string VersionName { get; set; } }
    public class ApplicationInfo : Java.Lang.Object { public string PackageName { get; set; } }
    public class ActivityInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string Name { get; set; }
    }
    public class ResolveInfo : Java.Lang.Object { public ActivityInfo ActivityInfo { get; set; } }

    /// <summary>Answers from the app's manifest and the device's list of installed apps.</summary>
    public class PackageManager : Java.Lang.Object
    {
        public class NameNotFoundException : Exception { }

        static string Android(XElement e, string name) => (string)e.Attribute(XName.Get(name, "http://schemas.android.com/apk/res/android"));

        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            // The package name and flags are ignored; the version always comes from this app's
            // manifest.
            return new PackageInfo { VersionName = Android(Device.Current.Manifest(), "versionName") };
        }

        public ApplicationInfo GetApplicationInfo(string packageName, int flags) => new ApplicationInfo { PackageName = packageName };

        public string GetApplicationLabel(ApplicationInfo info)
        {
            var label = Android(Device.Current.Manifest().Element("application"), "label");
            return label != null && label.StartsWith("@string/") ? Device.Current.GetString(label.Substring(8)) : label;
        }

        public IList<ResolveInfo> QueryIntentActivities(Intent intent, int flags)
        {
            // The intent is ignored: every installed entry is returned, split as PACKAGE/ACTIVITY,
            // with the package reused as the activity name when there is no slash.
            return Device.Current.InstalledApps.Select(app => app.Split('/'))
                .Select(p => new ResolveInfo { ActivityInfo = new ActivityInfo { PackageName = p[0], Name = p.Length > 1 ? p[1] : p[0] } })
                .ToList();
        }
    }
}

namespace Android.Content.Res
{
    /// <summary>Reads the Assets folder beside the built app, as an APK carries it.</summary>
    public class AssetManager : Java.Lang.Object
    {
        static string Full(string path) => Path.Combine(Device.Current.AppFolder, "Assets", path);

        public Stream Open(string fileName) => File.OpenRead(Full(fileName));

        public string[] List(string path)
        {
            var dir = new DirectoryInfo(Full(path));
            return dir.Exists ? dir.GetFileSystemInfos().Select(f => f.Name).OrderBy(n => n, StringComparer.Ordinal).ToArray() : new string[0];
        }

        public Task<string[]> ListAsync(string path) => Task.FromResult(List(path));
    }

    public class Configuration : Java.Lang.Object
    {
        public Java.Util.Locale Locale => Device.Current.Locale;
    }

    public class Resources : Java.Lang.Object
    {
        public class NotFoundException : Exception
        {
            public NotFoundException(string name) : base("Resource not found: " + name) { }
        }

        public Configuration Configuration { get; } = new Configuration();
    }
}
