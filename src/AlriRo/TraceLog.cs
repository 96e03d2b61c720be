/*
 * Writes tagged messages to the Android log at five levels and logs exceptions that nothing
 * caught. The #define here applies only to this file. Whether a [Conditional] call is kept depends
 * on the symbols defined where the call is written, so other files keep Trace* calls only if they
 * define a listed symbol themselves. The static constructor runs on first use of TraceLog and
 * subscribes to unobserved task exceptions and Android unhandled exceptions; each handler logs the
 * exception through Unexpected and reports it to analytics.
 */
#define TRACE_ALL
using Android.Runtime;
using Android.Util;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace AlriRo
{
    public static class TraceLog
    {
        private enum LogLevel
        {
            Verbose,
            Debug,
            Info,
            Warn,
            Error
        }

        static TraceLog()
        {
            // If not properly disabled, can cause crash and just be very bad in general.
            TaskScheduler.UnobservedTaskException   += TaskScheduler_UnobservedTaskException;   // On suspended
            AndroidEnvironment.UnhandledExceptionRaiser += UnhandledException;
        }
        
        // Always log
        public static void Verbose(string tag, string format, params object[] args) { _Log(LogLevel.Verbose, tag, format, args); }
        public static void Debug(string tag, string format, params object[] args)   { _Log(LogLevel.Debug, tag, format, args); }
        public static void Info(string tag, string format, params object[] args)    { _Log(LogLevel.Info, tag, format, args); }
        public static void Warn(string tag, string format, params object[] args)    { _Log(LogLevel.Warn, tag, format, args); }
        public static void Error(string tag, string format, params object[] args)   { _Log(LogLevel.Error, tag, format, args); }


        // Only when tracing is enabled
        [Conditional("TRACE_ALL")]
        public static void TraceVerbose(string tag, string format, params object[] args) { _Log(LogLevel.Verbose, tag, format, args); }

        /// <summary>
        /// Several Conditional attributes combine as "or": the call is kept if any one of the
        /// symbols is defined at the call site.
        /// </summary>
        [Conditional("TRACE_ALL")]
        [Conditional("TRACE")]
        public static void TraceDebug(string tag, string format, params object[] args)   { _Log(LogLevel.Debug, tag, format, args); }

        [Conditional("TRACE_ALL")]
        [Conditional("TRACE")]
        public static void TraceInfo(string tag, string format, params object[] args)    { _Log(LogLevel.Info, tag, format, args); }

        [Conditional("TRACE_ALL")]
        [Conditional("TRACE")]
        public static void TraceWarn(string tag, string format, params object[] args)    { _Log(LogLevel.Warn, tag, format, args); }

        /// <summary>
        /// TraceError also stays in builds that define only DEBUG.
        /// </summary>
        [Conditional("TRACE_ALL")]
        [Conditional("TRACE")]
        [Conditional("DEBUG")]
        public static void TraceError(string tag, string format, params object[] args)   { _Log(LogLevel.Error, tag, format, args); }

        public static void Unexpected(string tag, Exception e, string methodName = null)
        {
            // A null exception writes nothing.
            if (e == null)
                return;

            // When no method name is given, the null and the name format as empty text, giving
            // "Unexpected: IOException"; otherwise the line reads "Unexpected: IOException in
            // Load".
            _Log(LogLevel.Error, tag, "Unexpected: {0}{1}{2}", e.GetType().Name,
                                                               string.IsNullOrWhiteSpace(methodName) ? null : " in ",
                                                               methodName);            

            // The full exception text is passed as an argument to "{0}", so braces inside it are
            // not read as format items; this call stays because this file defines TRACE_ALL.
            TraceError(tag, "{0}", e.ToString());
        }

        private static void UnhandledException(object sender, RaiseThrowableEventArgs args)
        {
            var exc = args.Exception;
            Unexpected(nameof(TraceLog), exc, nameof(UnhandledException));

            // Wraps the exception in a non-fatal ErrorBuilder and passes it, with the handler's
            // name, to the analytics SendError.
            AlriRo.AppInfo.AppC.Analytics.SendError<object>( ErrorBuilder.New(exc), nameof(UnhandledException));
        }

        private static void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs args)
        {
            var exc = args.Exception;
            Unexpected(nameof(TraceLog), exc, nameof(TaskScheduler_UnobservedTaskException) );
            
            AlriRo.AppInfo.AppC.Analytics.SendError<object>( ErrorBuilder.New(exc), nameof(TaskScheduler_UnobservedTaskException));
        }

        #region Private Methods

        private static void _Log(LogLevel lvl, string tag, string format, params object[] args)
        {
            // A caller that passes null for args gets a one-element array in its place, so the log
            // call still receives an array.
            args = args ?? new object[1];
            switch (lvl)
            {
                case LogLevel.Verbose:
                    Android.Util.Log.Verbose(tag, format, args);
                    break;
                case LogLevel.Debug:
                    Android.Util.Log.Debug(tag, format, args);
                    break;
                case LogLevel.Info:
                    Android.Util.Log.Info(tag, format, args);
                    break;
                case LogLevel.Warn:
                    Android.Util.Log.Warn(tag, format, args);
                    break;
                case LogLevel.Error:
                    Android.Util.Log.Error(tag, format, args);
                    break;
            }
        }

        #endregion
    }
}
