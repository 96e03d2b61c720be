// Stand-in for the SDKs bound to Android that the app calls: Firebase (messaging, instance id,
// analytics), Google Analytics, Azure Notification Hubs, the app badge plugin and Branch deep
// links. Nothing leaves the machine: hits, registrations and badges are recorded as events.
using System;
using System.Collections.Generic;
using System.Linq;
using Android;
using Android.App;
using Android.Content;

namespace Firebase.Iid
{
    public class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();
        /// <summary>
        /// Settable in this stub so the device can hand out its stored token; in the Firebase
        /// binding it is read-only.
        /// </summary>
        public string Token { get; set; }
    }

    public class FirebaseInstanceIdService : Service
    {
        public virtual void OnTokenRefresh() { }
    }
}

namespace Firebase.Messaging
{
    public class RemoteMessage : Java.Lang.Object
    {
        public RemoteMessage(IDictionary<string, string> data) { Data = data; }
        public IDictionary<string, string> Data { get; }
    }

    public class FirebaseMessagingService : Service
    {
        public virtual void OnNewToken(string token) { }
        public virtual void OnMessageReceived(RemoteMessage message) { }
    }
}

namespace Firebase.Analytics
{
    public class FirebaseAnalytics : Java.Lang.Object
    {
        public static FirebaseAnalytics GetInstance(Context context) => new FirebaseAnalytics();
        public void SetUserProperty(string name, string value) => Device.Current.Record("firebase", "property " + name + "=" + value);

        public void LogEvent(string name, Android.OS.Bundle parameters)
        {
            // A null bundle throws here, while Firebase accepts one.
            Device.Current.Record("firebase", "event " + name + string.Concat(parameters.Values.Select(kv => " " + kv.Key + "=" + kv.Value)));
        }
    }
}

namespace Android.Gms.Analytics
{
    public class GoogleAnalytics : Java.Lang.Object
    {
        public static GoogleAnalytics GetInstance(Context context) => new GoogleAnalytics();
        public void SetLocalDispatchPeriod(int dispatchPeriodInSeconds) { }
        public Tracker NewTracker(string trackingId) => new Tracker(trackingId);
    }

    /// <summary>Keeps the values set on it, as a tracker does, and adds them to each hit it sends.</summary>
    public class Tracker : Java.Lang.Object
    {
        readonly string _id;
        readonly Dictionary<string, string> _set = new Dictionary<string, string>();
        internal Tracker(string id) { _id = id; }

        public void Set(string key, string value) => _set[key] = value;
        public void SetScreenName(string name) => Set("&cd", name);
        public void SetTitle(string title) => Set("&dt", title);
        public void SetPage(string page) => Set("&dp", page);
        public void SetAppVersion(string version) => Set("&av", version);
        public void EnableAutoActivityTracking(bool enabled) { }
        public void EnableExceptionReporting(bool enabled) { }
        public void SetSessionTimeout(long sessionTimeout) { }

        public void Send(IDictionary<string, string> hit)
        {
            // A key set on the tracker and given again in the hit is recorded twice, where Google
            // Analytics lets the hit's value win.
            var all = _set.Concat(hit).Select(kv => kv.Key.TrimStart('&') + "=" + kv.Value);
            Device.Current.Record("analytics", _id + " " + string.Join(" ", all));
        }
    }

    public static class HitBuilders
    {
        public class HitBuilder : Java.Lang.Object
        {
            internal readonly Dictionary<string, string> Hit = new Dictionary<string, string>();
            public IDictionary<string, string> Build() => new Dictionary<string, string>(Hit);
        }

        public class ScreenViewBuilder : HitBuilder
        {
            public ScreenViewBuilder() { Hit["&t"] = "screenview"; }
        }

        public class EventBuilder : HitBuilder
        {
            public EventBuilder() { Hit["&t"] = "event"; }
            public EventBuilder SetCategory(string category) { Hit["&ec"] = category; return this; }
            public EventBuilder SetAction(string action) { Hit["&ea"] = action; return this; }
            public EventBuilder SetLabel(string label) { Hit["&el"] = label; return this; }
            public EventBuilder SetValue(long value) { Hit["&ev"] = value.ToString(); return this; }
        }

        public class ExceptionBuilder : HitBuilder
        {
            public ExceptionBuilder() { Hit["&t"] = "exception"; }
            public ExceptionBuilder SetDescription(string description) { Hit["&exd"] = description; return this; }
            public ExceptionBuilder SetFatal(bool fatal) { Hit["&exf"] = fatal ? "1" : "0"; return this; }
        }
    }
}

namespace WindowsAzure.Messaging
{
    public class NotificationHub : Java.Lang.Object
    {
        readonly string _path;
        /// <summary>
        /// The connection string and context are ignored; no registration reaches Azure.
        /// </summary>
        public NotificationHub(string notificationHubPath, string connectionString, Context context) { _path = notificationHubPath; }

        public void Register(string pnsHandle, params string[] tags)
        {
            Device.Current.Record("hub", _path + " " + pnsHandle + (tags.Length == 0 ? "" : " " + string.Join(",", tags)));
        }
    }
}

namespace Plugin.Badge
{
    public class Badge
    {
        public void SetBadge(int badgeNumber, string title = null) => Device.Current.Record("badge", badgeNumber.ToString());
        public void ClearBadge() => Device.Current.Record("badge", "0");
    }

    public static class CrossBadge
    {
        public static Badge Current { get; } = new Badge();
    }
}

namespace BranchXamarinSDK
{
    public class BranchError : Java.Lang.Object
    {
        public string ErrorMessage { get; set; }
    }

    public interface IBranchSessionInterface
    {
        void InitSessionComplete(Dictionary<string, object> data);
        void SessionRequestError(BranchError error);
    }

    public static class BranchAndroid
    {
        public static void GetAutoInstance(Context context) { }

        /// <summary>Posts InitSessionComplete with the launch link's query values (none without a link).</summary>
        public static void Init(Activity activity, string branchKey, IBranchSessionInterface callback)
        {
            var data = new Dictionary<string, object>();
            var uri = Device.Current.LaunchUri;
            var q = uri == null ? -1 : uri.IndexOf('?');
            if (q >= 0)
                foreach (var pair in uri.Substring(q + 1).Split('&').Where(p => p.Length > 0))
                {
                    var kv = pair.Split(new[] { '=' }, 2);
                    data[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : "";
                }
            // The callback always comes later on the UI thread and never as SessionRequestError,
            // whereas Branch can report an error.
            Device.Current.Post(() => callback.InitSessionComplete(data));
        }
    }
}
