// Stand-in for the small pieces of the platform the app touches: Android.OS, Android.Net,
// Android.Runtime, Android.Util (logcat, recorded as "log" events), the platform's own resource
// ids, Manifest permissions and the Java.* types that Xamarin binds.
using System;
using System.Collections.Generic;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string SendSms = "android.permission.SEND_SMS";
        }
    }

    /// <summary>The platform's own resources (android.R).</summary>
    public static class Resource
    {
        public static class Drawable
        {
            public const int IcDialogAlert = 0x01080027;
            public const int IcDialogInfo = 0x01080028;
            public const int IcNotificationOverlay = 0x01080076;
        }

        public static class String
        {
            public const int Ok = 0x0104000a;
        }
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes { Kitkat = 19, O = 26, Tiramisu = 33 }

    public static class Build
    {
        public static string Serial => "unknown";
        public static string Model => "Stand-in Device";

        public static class VERSION
        {
            /// <summary>
            /// Always reports API 33 here, whatever machine runs the code; on Android it is the
            /// version of the system the app runs on, so here every check against an older level
            /// passes.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
            public static string Sdk => ((int)SdkInt).ToString();
        }
    }

    public class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, string> Values = new Dictionary<string, string>();
        public void PutString(string key, string value) => Values[key] = value;
    }

    public class Handler : Java.Lang.Object
    {
        /// <summary>
        /// Always runs the action on the device's UI thread and always returns true, whichever
        /// thread built the handler; Android posts to the handler's own looper and returns false
        /// when that looper is quitting.
        /// </summary>
        public bool PostDelayed(Action action, long delayMillis)
        {
            Device.Current.PostDelayed(action, delayMillis);
            return true;
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string _uri;
        Uri(string uri) { _uri = uri; }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public string Scheme
        {
            get
            {
                var i = _uri.IndexOf(':');
                // Lowercases the scheme, while Android's Uri returns it as written.
                return i > 0 ? _uri.Substring(0, i).ToLowerInvariant() : null;
            }
        }

        public override string ToString() => _uri;
    }

    public class NetworkInfo : Java.Lang.Object { }

    public class ConnectivityManager : Java.Lang.Object
    {
        /// <summary>Null while the device's network is off.</summary>
        public NetworkInfo ActiveNetworkInfo => Device.Current.Online ? new NetworkInfo() : null;
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public Exception Exception { get; set; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        internal static void Raise(Exception e) => UnhandledExceptionRaiser?.Invoke(null, new RaiseThrowableEventArgs { Exception = e });
    }
}

namespace Android.Util
{
    public class AndroidRuntimeException : Exception
    {
        public AndroidRuntimeException(string message) : base(message) { }
    }

    public static class Log
    {
        static void Write(string level, string tag, string format, object[] args)
        {
            // As on Android, the text is always formatted with the arguments.
            var text = string.Format(format, args);
            Device.Current?.Record("log", level + "/" + tag + ": " + text);
        }

        public static void Verbose(string tag, string format, params object[] args) => Write("V", tag, format, args);
        public static void Debug(string tag, string format, params object[] args) => Write("D", tag, format, args);
        public static void Info(string tag, string format, params object[] args) => Write("I", tag, format, args);
        public static void Warn(string tag, string format, params object[] args) => Write("W", tag, format, args);
        public static void Error(string tag, string format, params object[] args) => Write("E", tag, format, args);
    }
}

namespace Java.Lang
{
    public class Object : IDisposable
    {
        /// <summary>
        /// Does nothing in this stub, unlike Xamarin, where it releases the Java peer.
        /// </summary>
        public void Dispose() { }
    }

    public class String : Object
    {
        readonly string _value;
        public String(string value) { _value = value; }
        public override string ToString() => _value;
    }

    public static class JavaSystem
    {
        /// <summary>Ends the app's run on the device, never the process it runs in.</summary>
        public static void Exit(int status) => Android.Device.Current.Exit(status);
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { AbsolutePath = path; }
        public string AbsolutePath { get; }
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        public Locale(string language, string country) { Language = language; Country = country; }
        public string Language { get; }
        public string Country { get; }
        public override string ToString() => Language + "_" + Country;
    }
}
