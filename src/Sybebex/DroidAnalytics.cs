/*
 * Sends analytics for an Android app to up to three destinations: a Google Analytics tracker built
 * from the app's configured ID, a second tracker built from a fixed ID, and Firebase Analytics.
 * Each tracker is created lazily on first access and kept in a static field. Most senders check
 * their input, send a hit to the fixed-ID tracker, log a Firebase event through
 * FirebaseAnalyticsTracking, and send to the configured tracker only when GATracker is non-null.
 * GATracker is null whenever NotTracking holds. The two custom senders skip the fixed-ID tracker.
 */
using System;
using Android.Gms.Analytics;
using System.Collections.Generic;
using AlriRo;
using AppInfo = AlriRo.AppInfo;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using Android.App;
using Firebase;
using Firebase.Analytics;
using Android.OS;
using System.Linq;

namespace Sybebex
{
    /// <summary>
    /// Instances hold no state of their own, because every field is static or const, so all
    /// instances share the same trackers and the same cached ID.
    /// </summary>
    public class DroidAnalytics : IAnalytics
    {
        /// <summary>
        /// Passed to NewTracker for ANGATracker. Unlike TrackerId, it is not read from app info and
        /// is not subject to NotTracking.
        /// </summary>
        private const string AN_TRACKING_ID = "YOUR_AN_TRACKING_ID";
        private const string PROPERTY_ID = "YOUR_PROPERTY_ID";
        /// <summary>
        /// Passed to SetLocalDispatchPeriod when either Google Analytics tracker is built.
        /// </summary>
        private const int DISPATCH_TIME = 300;
        /// <summary>
        /// Passed to SetSessionTimeout on both Google Analytics trackers.
        /// </summary>
        private const int SESSION_TIMEOUT = 500;
        private const string TAG = "DroidAnalytics";

        /// <summary>
        /// Static as _trackerId is, so every instance reads the app info once between them.
        /// </summary>
        private static bool _setTrackerId = false;
        /// <summary>
        /// May hold null or whitespace if app info has no ID, and NotTracking then reports true.
        /// </summary>
        private static string _trackerId;

        /// <summary>
        /// Each of these is created on first access by its property and then reused by every
        /// instance.
        /// </summary>
        private static Tracker _gaTracker;
        private static FirebaseAnalytics _firebase;
        private static Tracker _ANgaTracker;

        /// <summary>
        /// The getter loads the ID from app info once. After any set, including a set to null, the
        /// getter returns the assigned value and never reloads it from app info.
        /// </summary>
        public string TrackerId
        {
            get
            {
                if (!_setTrackerId)
                {
                    _trackerId = AppInfo.AppC.core.CurrentAppInfo.GATrackingIDAndroid;
                    _setTrackerId = true;
                }

                return _trackerId;
            }
            set
            {
                _setTrackerId = true;

                // Assigning the same ID again keeps the existing tracker. Only a different value
                // forces GATracker to build a new one.
                if (_trackerId != value)
                {
                    //If updating tracker id null out _gaTracker so a new instance is created with updated id.
                    _gaTracker = null;
                }

                _trackerId = value;
            }
        }

        /// <summary>
        /// Builds the configured tracker on demand. The trackers in this file are set up with the
        /// same dispatch period, session timeout and flags, and differ only in the ID.
        /// </summary>
        public Tracker GATracker
        {
            get
            {
                // Null while NotTracking, so callers that test for null send no hits to it.
                if (NotTracking)
                    return null;
                if (_gaTracker == null)
                {
                    TraceLog.TraceDebug(TAG, "Creating GATracker with Id: {0}", TrackerId);
                    // GetInstance returns the shared analytics object for the context, so the
                    // dispatch period set here and in ANGATracker applies to the same object.
                    GoogleAnalytics instance = GoogleAnalytics.GetInstance(Application.Context);
                    instance.SetLocalDispatchPeriod(DISPATCH_TIME);
                    _gaTracker = instance.NewTracker(TrackerId);
                    // Automatic activity tracking is off, so screen hits come only from the
                    // explicit senders below.
                    _gaTracker.EnableAutoActivityTracking(false);
                    _gaTracker.EnableExceptionReporting(true);
                    _gaTracker.SetSessionTimeout(SESSION_TIMEOUT);
                }
                return _gaTracker;
            }
        }

        /// <summary>
        /// Not gated by NotTracking, so Firebase events are logged even when the configured tracker
        /// is off.
        /// </summary>
        public FirebaseAnalytics FirebaseTracker
        {
            get
            {
                if (_firebase == null)
                {
                    // Reading TrackerId here also fills its cache if it was not loaded yet.
                    TraceLog.TraceDebug(TAG, "Creating Firebase with Id: {0}", TrackerId);

                    _firebase = FirebaseAnalytics.GetInstance(Application.Context);

                }
                return _firebase;
            }
        }

        /// <summary>
        /// Built on first access, so the null checks before each use in the senders create this
        /// tracker rather than skip it.
        /// </summary>
        public Tracker ANGATracker
        {
            get
            {
                if (_ANgaTracker == null)
                {
                    GoogleAnalytics instance = GoogleAnalytics.GetInstance(Application.Context);
                    instance.SetLocalDispatchPeriod(DISPATCH_TIME);
                    _ANgaTracker = instance.NewTracker(AN_TRACKING_ID);
                    _ANgaTracker.EnableAutoActivityTracking(false);
                    _ANgaTracker.EnableExceptionReporting(true);
                    _ANgaTracker.SetSessionTimeout(SESSION_TIMEOUT);
                }
                return _ANgaTracker;
            }
        }

        /// <summary>
        /// App info is read on every call, not cached. For example, with Android tracking disabled,
        /// the result is true whatever the ID is.
        /// </summary>
        public bool NotTracking
        {
            // True when tracking is switched off for Android or no id is set. GATracker is then
            // null.
            get { return !AppInfo.AppC.core.CurrentAppInfo.EnableGATrackingIDAndroid || string.IsNullOrWhiteSpace(TrackerId); }
        }

        public void SetCustomDimension(int flag, string value)
        {
            if (NotTracking)
            {
                return;
            }

        }

        /// <summary>
        /// The version goes to the fixed-ID tracker first, and then to the configured tracker only
        /// while tracking is on.
        /// </summary>
        public void SetAppVersion(string version)
        {
            //ALWAYS track version
            if (ANGATracker != null)
            {
                ANGATracker.SetAppVersion(version);
            }

            if (NotTracking)
            {
                return;
            }

            // Because NotTracking was false just above, GATracker builds or returns a tracker here
            // rather than null.
            GATracker.SetAppVersion(version);
        }

        /// <summary>
        /// NoInlining keeps this method as its own stack frame, so the frame offsets counted in
        /// SendError&lt;T&gt; still point at the real caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SendError(ErrorBuilder error, string className, [CallerMemberName] string methodName = "")
        {
            // The class name is set before delegating so that SendError<T> keeps it. If className
            // is blank, SendError<T> replaces it with "DroidAnalytics", the type argument used
            // here.
            error.ClassName = className;
            // methodName is passed on explicitly, so the reported method is the original caller
            // and not this overload.
            SendError<DroidAnalytics>(error, methodName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SendError<T>(ErrorBuilder error, [CallerMemberName]string methodName="")
        {
            // Skips this method's own frame. Frame 1 is the direct caller, or the public SendError
            // overload when that is the entry point, whose caller is one frame further.
            StackFrame frame = new StackFrame(1, false);
            if (frame.GetMethod()?.Name == nameof(SendError) && frame.GetMethod().DeclaringType == typeof(DroidAnalytics))
                frame = new StackFrame(2, false);

            // This prefix is added to the exception description and is also sent to Firebase as
            // app_info.
            string addInfo = string.Format("AppId: {0} Version: {1} ", AppInfo.AppC.core.CurrentAppInfo.AppId, MainActivity.VERSION);

            // The class name is filled only when blank. For example, SendError<LoginPage> with no
            // class name set reports "LoginPage".
            if (string.IsNullOrWhiteSpace(error.ClassName))
            {
                error.ClassName = typeof(T).Name;
            }

            error.MethodName = methodName;

            HitBuilders.ExceptionBuilder builder = new HitBuilders.ExceptionBuilder();

            builder.SetFatal(error.IsFatal);
            // The caller frame chosen above is handed to error.Build, so the description refers to
            // the code that reported the error.
            builder.SetDescription(addInfo + error.Build(frame));

            // Always send errors to AN
            if (ANGATracker != null)
            {
                ANGATracker.Send(builder.Build());
            }

            // Send to Firebase
            var tag = "ionic_error";

            // The same keys serve as event parameters and as user properties.
            // FirebaseAnalyticsTracking sets both sets of values.
            var paramaters = new Dictionary<string, string>
            {
                { "app_error_name", methodName },
                { "app_info", addInfo }
            };

            var userProperties = new Dictionary<string, string>
            {
                { "app_error_name", methodName },
                { "app_info", addInfo }
            };

            // Firebase receives the error even when NotTracking is true. The check below only
            // guards the configured tracker.
            FirebaseAnalyticsTracking(tag, paramaters, userProperties);

            //Skip
            if (GATracker == null)
            {
                return;
            }

            // Build is called a second time on the same builder, giving this tracker its own hit
            // with the same fields.
            GATracker.Send(builder.Build());
        }

        public void SendScreenView(string name)
        {
            // A blank name returns before any tracker or Firebase call, so nothing is recorded.
            if (string.IsNullOrWhiteSpace(name))
            {
                TraceLog.Warn(TAG, "Not reporting screen view with no name set");
                return;
            }

            // Always Send Screen Views to AN
            if (ANGATracker != null)
            {
                // The screen name is set on the tracker, so later hits from it carry this name
                // until another screen name is set.
                ANGATracker.SetScreenName(name);
                ANGATracker.Send(new HitBuilders.ScreenViewBuilder().Build());
            }

            // Send to Firebase

            var tag = "screen_view";
            var paramaters = new Dictionary<string, string>
            {
                { "screen_name", name },
            };

            var userProperties = new Dictionary<string, string>
            {
                { "screen_name", name }
            };

            FirebaseAnalyticsTracking(tag, paramaters, userProperties);

            //SKIP
            if (GATracker == null)
            {
                return;
            }

            GATracker.SetScreenName(name);
            GATracker.Send(new HitBuilders.ScreenViewBuilder().Build());

        }

        public void SendPage(string pageTitle)
        {
            if (string.IsNullOrWhiteSpace(pageTitle))
            {
                TraceLog.Warn(TAG, "Not reporting screen view with no name set");
                return;
            }

            // Always send page views to AN
            if (ANGATracker != null)
            {
                // The title stays set on the tracker for later hits, in the same way as the screen
                // name above.
                ANGATracker.SetTitle(pageTitle);
                ANGATracker.Send(new HitBuilders.ScreenViewBuilder().Build());
            }

            //Firebase
            var tag = "page_view";
            var paramaters = new Dictionary<string, string>
            {
                { "url", pageTitle },
            };

            var userProperties = new Dictionary<string, string>
            {
                { "url", pageTitle }
            };

            FirebaseAnalyticsTracking(tag, paramaters, userProperties);

            //SKIP
            if (GATracker == null)
            {
                return;
            }

            GATracker.SetTitle(pageTitle);
            GATracker.Send(new HitBuilders.ScreenViewBuilder().Build());

        }

        public void SendUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                TraceLog.Warn(TAG, "Not reporting screen view with no name set");
                return;
            }

            // Always send URLs to AN
            if (ANGATracker != null)
            {
                // The page set here also persists on the tracker for later hits.
                ANGATracker.SetPage(url);
                ANGATracker.Send(new HitBuilders.ScreenViewBuilder().Build());
            }

            //Firebase
            var tag = "send_url";
            var paramaters = new Dictionary<string, string>
            {
                { "url", url },
            };

            var userProperties = new Dictionary<string, string>
            {
                { "url", url }
            };

            FirebaseAnalyticsTracking(tag, paramaters, userProperties);

            //SKIP
            if (GATracker == null)
            {
                return;
            }

            GATracker.SetPage(url);
            GATracker.Send(new HitBuilders.ScreenViewBuilder().Build());

        }

        /// <summary>
        /// Hits for both trackers come from one builder. The label is added only when it is
        /// non-empty, and the value only when it is supplied.
        /// </summary>
        public void SendEvent(string cat, string action, string label = null, long? value = null)
        {
            if (string.IsNullOrWhiteSpace(cat))
            {
                TraceLog.Warn(TAG, "Not reporting event with no category set");
                return;
            }

            if (string.IsNullOrWhiteSpace(action))
            {
                TraceLog.Warn(TAG, "Not reporting screen view with no action set");
                return;
            }

            HitBuilders.EventBuilder builder = new HitBuilders.EventBuilder().SetCategory(cat).SetAction(action);

            if (!string.IsNullOrEmpty(label))
            {
                builder.SetLabel(label);
            }

            if (value.HasValue)
            {
                builder.SetValue(value.Value);
            }

            // ALWAYS track with AN
            if (ANGATracker != null)
            {
                ANGATracker.Send(builder.Build());
            }

            // Here the configured tracker is sent to before Firebase, whereas the screen, page and
            // URL senders log to Firebase first.
            if (!NotTracking && GATracker != null)
            {
                GATracker.Send(builder.Build());
            }

           //  Firebase
            var tag = "screen_event";

            // A null label or value stays in the dictionary but is dropped by
            // FirebaseAnalyticsTracking. An empty label "" is sent to Firebase, although the
            // builder above left it off the hits.
            var paramaters = new Dictionary<string, string>
            {
                { "action", action },
                { "label", label },
                { "value", value.HasValue ? value.ToString() : null },
                { "category", cat },
            };

            var userProperties = new Dictionary<string, string>
            {
                { "action", action },
                { "label", label },
                { "value", value.HasValue ? value.ToString() : null },
                { "category", cat },
            };

            FirebaseAnalyticsTracking(tag, paramaters, userProperties);

        }

        /// <summary>
        /// This works the same as SendEvent apart from the Firebase event name.
        /// </summary>
        public void PushNotification(string cat, string action, string label = null, long? value = null)
        {
            if (string.IsNullOrWhiteSpace(cat))
            {
                TraceLog.Warn(TAG, "Not reporting event with no category set");
                return;
            }

            if (string.IsNullOrWhiteSpace(action))
            {
                TraceLog.Warn(TAG, "Not reporting screen view with no action set");
                return;
            }

            HitBuilders.EventBuilder builder = new HitBuilders.EventBuilder().SetCategory(cat).SetAction(action);

            if (!string.IsNullOrEmpty(label))
            {
                builder.SetLabel(label);
            }

            if (value.HasValue)
            {
                builder.SetValue(value.Value);
            }

            // ALWAYS track with AN
            if (ANGATracker != null)
            {
                ANGATracker.Send(builder.Build());
            }

            if (!NotTracking && GATracker != null)
            {
                GATracker.Send(builder.Build());
            }


            //Firebase
            var tag = "push_event";

            var paramaters = new Dictionary<string, string>
            {
                { "action", action },
                { "label", label },
                { "value", value.HasValue ? value.ToString() : null },
                { "category", cat },
            };

            var userProperties = new Dictionary<string, string>
            {
                { "action", action },
                { "label", label },
                { "value", value.HasValue ? value.ToString() : null },
                { "category", cat },
            };

            FirebaseAnalyticsTracking(tag, paramaters, userProperties);

        }

        /// <summary>
        /// Both the key and the value must be non-blank. Nothing is sent to the fixed-ID tracker.
        /// </summary>
        public void SendCustom(string key, string value)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                TraceLog.Warn(TAG, "Not reporting custom no key was set.");
                return;
            }

            if (string.IsNullOrWhiteSpace(value))
            {
                TraceLog.Warn(TAG, "Not reporting custom no key was set.");
                return;
            }

             //Firebase
            var tag = "ionic_custom";
            // The caller's key becomes the name of both the event parameter and the user property.
            var paramaters = new Dictionary<string, string>
            {
                { key, value },
            };

            var userProperties = new Dictionary<string, string>
            {
                { key, value }
            };

            FirebaseAnalyticsTracking(tag, paramaters, userProperties);

            //SKIP
            if (GATracker == null)
            {
                return;
            }

            // Set stores the field on the tracker, so it is also sent with that tracker's later
            // hits, not only with the screen view below.
            GATracker.Set(key, value);
            GATracker.Send(new HitBuilders.ScreenViewBuilder().Build());

        }

        /// <summary>
        /// Expects "k1:v1;k2:v2". For "a:1;b;a:2:x", "b" is skipped, the text after a second colon
        /// is dropped, and the last duplicate wins, giving a = "2". This method never sends to AN.
        /// </summary>
        public void SendCustom2(string data)
        {
            // An empty string splits into one empty entry, which has no colon and is skipped.
            // Firebase then gets "ionic_custom2" with an empty bundle, and the configured tracker
            // sends a plain screen view.
            string[] kv = data.Split(new char[] { ';' });

            if (kv == null || kv.Count() == 0)
            {
                return;
            }

            Dictionary<string, string> dict = new Dictionary<string, string>();

            foreach (string key in kv)
            {
                string[] pair = key.Split(new string[] { ":" }, StringSplitOptions.None);
                if (pair.Length < 2)
                {
                    continue;
                }
                dict[pair[0]] = pair[1];
            }

            //Firebase
            var tag = "ionic_custom2";

            // The same dictionary serves as both the parameters and the user properties.
            FirebaseAnalyticsTracking(tag, dict, dict);

            //SKIP
            if (GATracker == null)
            {
                return;
            }

            // Each pair stays set on the tracker after the screen view below, in the same way as
            // in SendCustom.
            foreach (KeyValuePair<string, string> kvp in dict)
            {
                GATracker.Set(kvp.Key, kvp.Value);
            }

            GATracker.Send(new HitBuilders.ScreenViewBuilder().Build());
        }

        //Firebase
        void FirebaseAnalyticsTracking(string eventName, Dictionary<string, string> userProperties, Dictionary<string, string> parameters)
        {
            //Firebase
            foreach (KeyValuePair<string, string> kvp in userProperties)
            {
                // Null values are skipped. Each non-null pair is set as a Firebase user property
                // before the event is logged.
                if (kvp.Value != null)
                {
                    FirebaseTracker.SetUserProperty(kvp.Key, kvp.Value);
                }
            }

            Bundle bundle = new Bundle();

            foreach (KeyValuePair<string, string> kvp in parameters)
            {
                if (kvp.Value != null)
                {
                    // Values go into the bundle as strings, so a numeric value such as 5 is logged
                    // as the text "5".
                    bundle.PutString(kvp.Key, kvp.Value);
                }
            }

            // The event is logged even when every value was null, in which case the bundle is
            // empty.
            FirebaseTracker.LogEvent(eventName, bundle);
        }
    }
}
