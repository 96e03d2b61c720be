// Stand-in for Android.App: the application context, activities and their lifecycle on the
// device's UI thread, services, dialogs, notifications and pending intents (all recorded).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Webkit;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public bool Exported { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataHost { get; set; }
        public string DataScheme { get; set; }
    }

    public class Application : Context
    {
        public static Context Context { get; internal set; }
    }

    public class Service : Context { }

    public class Activity : Context
    {
        readonly Dictionary<int, View> _views = new Dictionary<int, View>();
        View _content;

        public Intent Intent { get; set; }
        public bool IsFinishing { get; private set; }
        public ScreenOrientation RequestedOrientation { get; set; }

        public bool IsTaskRoot
        {
            get { lock (Device.Current.Activities) return Device.Current.Activities.FirstOrDefault(a => !a.IsFinishing) == this; }
        }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        public virtual void OnBackPressed() => Finish();
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        internal void PerformCreate()
        {
            // The saved-state bundle is always null and OnStart is skipped, unlike Android, which
            // calls onStart between onCreate and onResume and passes saved state when restoring.
            OnCreate(null);
            OnResume();
        }

        public virtual void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            Device.Current.Post(() => PerformFinish(true));
        }

        internal void PerformFinish(bool resumeNext)
        {
            IsFinishing = true;
            var wasTop = !Device.Current.Activities.Any(a => !a.IsFinishing && Device.Current.Activities.IndexOf(a) > Device.Current.Activities.IndexOf(this));
            Device.Current.Remove(this);
            Device.Current.Record("finish", GetType().Name);
            if (resumeNext && wasTop)
                Device.Current.TopActivity?.OnResume();
        }

        public void Recreate()
        {
            Device.Current.Record("recreate", GetType().Name);
            Finish();
            Device.Current.Post(() => Device.Current.Create(Intent));
        }

        public void RunOnUiThread(Action action)
        {
            if (Device.Current.IsUiThread)
                action();
            else
                Device.Current.Post(action);
        }

        public void OverridePendingTransition(int enterAnim, int exitAnim)
        {
            Device.Current.Record("transition", Device.Current.ResourceName("Animation", enterAnim) + " " + Device.Current.ResourceName("Animation", exitAnim));
        }

        /// <summary>Inflates Resources/layout/NAME.xml into views keyed by their android:id.</summary>
        public void SetContentView(int layoutResId)
        {
            var name = Device.Current.ResourceName("Layout", layoutResId);
            var file = Path.Combine(Device.Current.AppFolder, "Resources", "layout", name + ".xml");
            _views.Clear();
            _content = Inflate(XDocument.Load(file).Root);
        }

        View Inflate(XElement e)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var type = e.Name.LocalName.Split('.').Last();
            View view;
            switch (type)
            {
                case "WebView": view = new WebView(this); break;
                case "TextView": view = new Widget.TextView(this); break;
                case "Button": view = new Widget.Button(this); break;
                case "ImageView": view = new Widget.ImageView(this); break;
                case "ProgressBar": view = new Widget.ProgressBar(this); break;
                case "RelativeLayout": view = new Widget.RelativeLayout(this); break;
                case "FrameLayout": view = new Widget.FrameLayout(this); break;
                case "SwipeRefreshLayout": view = new AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout(this); break;
                case "Toolbar": view = new AndroidX.AppCompat.Widget.Toolbar(this); break;
                // Any other element name becomes a plain ViewGroup, whereas Android's inflater
                // builds the named class and fails if it cannot.
                default: view = new ViewGroup(this); break;
            }
            var id = (string)e.Attribute(android + "id");
            if (id != null)
            {
                view.IdName = id.Substring(id.IndexOf('/') + 1);
                view.Id = Device.Current.ResourceId("Id", view.IdName);
                _views[view.Id] = view;
            }
            var visibility = (string)e.Attribute(android + "visibility");
            if (visibility != null)
                view.SetVisibility(visibility == "gone" ? ViewStates.Gone : visibility == "invisible" ? ViewStates.Invisible : ViewStates.Visible);
            if (view is ViewGroup group)
                foreach (var child in e.Elements())
                    group.AddView(Inflate(child));
            return view;
        }

        public T FindViewById<T>(int id) where T : View => _views.TryGetValue(id, out var v) ? v as T : null;

        internal IEnumerable<View> Views() => _content == null ? Enumerable.Empty<View>() : _content.Descendants();
    }

    public class DialogClickEventArgs : EventArgs { }

    public class AlertDialog : Java.Lang.Object
    {
        internal string Title, Message, Positive;
        internal EventHandler<DialogClickEventArgs> OnPositive;

        /// <summary>Presses the dialog's positive button, as the user would.</summary>
        public void PressPositive() => Device.Current.Post(() => OnPositive?.Invoke(this, new DialogClickEventArgs()));

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog _dialog = new AlertDialog();
            public Builder(Context context) { }
            public Builder SetTitle(string title) { _dialog.Title = title; return this; }
            public Builder SetMessage(string message) { _dialog.Message = message; return this; }
            /// <summary>
            /// The icon and the cancelable setting are ignored in this stub.
            /// </summary>
            public Builder SetIcon(int iconId) => this;
            public Builder SetCancelable(bool cancelable) => this;
            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetPositiveButton(Device.Current.GetString(textId), handler);
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.Positive = text;
                _dialog.OnPositive = handler;
                return this;
            }

            public AlertDialog Show()
            {
                Device.Current.LastDialog = _dialog;
                Device.Current.Record("dialog", (_dialog.Title == null ? "" : _dialog.Title + ": ") + _dialog.Message + " [" + _dialog.Positive + "]");
                return _dialog;
            }
        }
    }

    public enum NotificationImportance { Default = 3 }
    public enum NotificationVisibility { Public = 1 }

    public class NotificationChannel : Java.Lang.Object
    {
        /// <summary>
        /// Name and importance are dropped; only the id is kept.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; }
        public string Id { get; }
        public NotificationVisibility LockscreenVisibility { get; set; }
        public void EnableLights(bool lights) { }
        public void EnableVibration(bool vibration) { }
    }

    public class Notification : Java.Lang.Object
    {
        internal string Title, Text;
        internal List<string> Lines = new List<string>();
        internal PendingIntent ContentIntent;
        internal bool AutoCancel;

        public class Style : Java.Lang.Object { }

        public class InboxStyle : Style
        {
            internal string BigTitle;
            internal List<string> Lines = new List<string>();
            public InboxStyle SetBigContentTitle(string title) { BigTitle = title; return this; }
            public InboxStyle AddLine(string line) { Lines.Add(line); return this; }
        }

        public class Builder : Java.Lang.Object
        {
            readonly Notification _n = new Notification();
            public Builder(Context context) { }
            public Builder(Context context, string channelId) { }
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetLargeIcon(Graphics.Bitmap icon) => this;
            public Builder SetContentTitle(string title) { _n.Title = title; return this; }
            public Builder SetContentText(string text) { _n.Text = text; return this; }
            public Builder SetAutoCancel(bool autoCancel) { _n.AutoCancel = autoCancel; return this; }
            public Builder SetContentIntent(PendingIntent intent) { _n.ContentIntent = intent; return this; }
            /// <summary>
            /// Only an InboxStyle's lines are kept; its big title and any other style are ignored,
            /// unlike Android, which renders the style.
            /// </summary>
            public Builder SetStyle(Style style) { _n.Lines = (style as InboxStyle)?.Lines ?? _n.Lines; return this; }
            public Notification Build() => _n;
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        public void CreateNotificationChannel(NotificationChannel channel) { }

        /// <summary>
        /// The id is ignored and nothing checks whether notifications are enabled: every call is
        /// recorded and replaces the last notification, whereas Android updates by id and shows
        /// nothing when the app's notifications are off.
        /// </summary>
        public void Notify(int id, Notification notification)
        {
            Device.Current.LastNotification = notification;
            Device.Current.Record("notification", notification.Title + ": " + notification.Text + " | " + string.Join(" | ", notification.Lines.Select(l => l.TrimEnd())));
        }
    }

    [Flags]
    public enum PendingIntentFlags { CancelCurrent = 0x10000000, UpdateCurrent = 0x8000000, Immutable = 0x4000000, Mutable = 0x2000000 }

    public class PendingIntent : Java.Lang.Object
    {
        readonly Intent[] _intents;
        readonly Context _context;
        PendingIntent(Context context, Intent[] intents) { _context = context; _intents = intents; }

        /// <summary>
        /// Request code and flags are ignored, so each call gives a separate pending intent, unlike
        /// Android, which matches existing ones by request code and intent and applies the update
        /// and cancel flags.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, new[] { intent });
        public static PendingIntent GetActivities(Context context, int requestCode, Intent[] intents, PendingIntentFlags flags) => new PendingIntent(context, intents);

        /// <summary>The system starts it, outside any activity, so always in a new task.</summary>
        internal void Send()
        {
            foreach (var intent in _intents)
                _context.StartActivity(intent.AddFlags(Content.ActivityFlags.NewTask));
        }
    }

    public class TaskStackBuilder : Java.Lang.Object
    {
        readonly List<Intent> _intents = new List<Intent>();
        public static TaskStackBuilder Create(Context context) => new TaskStackBuilder();
        public TaskStackBuilder AddNextIntent(Intent intent) { _intents.Add(intent); return this; }
        public Intent[] GetIntents() => _intents.ToArray();
    }
}
