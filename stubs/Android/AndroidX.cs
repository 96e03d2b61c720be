// Stand-in for the AndroidX libraries the app uses: AppCompat activities and toolbar, the swipe
// refresh layout, permission helpers answered from the device's permission states, notification
// settings, and Chrome custom tabs (recorded).
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;

namespace AndroidX.AppCompat.App
{
    public class ActionBar : Java.Lang.Object
    {
        public string Title { get; set; }
    }

    public class AppCompatActivity : Activity
    {
        public ActionBar SupportActionBar { get; private set; }
        public void SetSupportActionBar(Widget.Toolbar toolbar) => SupportActionBar = new ActionBar();
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }
    }
}

namespace AndroidX.SwipeRefreshLayout.Widget
{
    public class SwipeRefreshLayout : ViewGroup
    {
        public SwipeRefreshLayout(Context context) : base(context) { }
        public bool Refreshing { get; set; }
        public event EventHandler Refresh;
        /// <summary>
        /// The colours are ignored here, while AndroidX uses them for the refresh spinner.
        /// </summary>
        public void SetColorSchemeColors(params int[] colors) { }

        /// <summary>The user pulls down to refresh.</summary>
        public void PerformRefresh()
        {
            Refreshing = true;
            Refresh?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission)
            => Android.Device.Current.GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission)
            => Android.Device.Current.RationalePermissions.Contains(permission);

        /// <summary>Recorded; the answer is the device's current state for each permission.</summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            Android.Device.Current.Record("permission", "request " + string.Join(",", permissions));
            var results = permissions.Select(p => Content.ContextCompat.CheckSelfPermission(activity, p)).ToArray();
            // No dialog is shown and nothing is asked: the results are the device's current grant
            // states, delivered later through the device's post queue, whereas Android lets the
            // user answer first.
            Android.Device.Current.Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
        }
    }

    public class NotificationManagerCompat : Java.Lang.Object
    {
        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();
        public bool AreNotificationsEnabled() => Android.Device.Current.NotificationsEnabled;
    }
}

namespace AndroidX.Browser.CustomTabs
{
    public class CustomTabsIntent : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public Builder SetToolbarColor(int color) => this;
            public Builder SetShowTitle(bool showTitle) => this;
            public CustomTabsIntent Build() => new CustomTabsIntent();
        }
    }

    public class CustomTabsActivityManager : Java.Lang.Object
    {
        public CustomTabsActivityManager(Activity activity) { }
        /// <summary>
        /// The URL is only recorded, not opened in a browser tab.
        /// </summary>
        public void LaunchUrl(string url, CustomTabsIntent customTabsIntent) => Android.Device.Current.Record("customtab", url);
        public bool BindService(string packageName = null) => true;
    }
}
