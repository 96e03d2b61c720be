/*
 * Declares the analytics contract used across the app. The enum's values are cast to int before
 * they are passed to SetCustomDimension, as CoreActivity does. The interface covers screen, page,
 * URL, event, version and error reporting.
 */
using System.Runtime.CompilerServices;


namespace AlriRo
{
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member 'CustomDimensionFlags.None'
    /// <summary>
    /// The members are read one at a time as dimension indexes, for example
    /// (int)CustomDimensionFlags.View, which is 5; they are not combined.
    /// </summary>
    public enum CustomDimensionFlags
    {
        None = 0x0,
        TenantId = 0x1,
        AppId = 0x2,
        Email = 0x3,
        Domain = 0x4,
        View = 0x5
    }
#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member 'CustomDimensionFlags.None'

    public interface IAnalytics
    {
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member 'IAnalytics.TrackerId'
        string TrackerId { get; set; }

        bool NotTracking { get;}
#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member 'IAnalytics.TrackerId'

        void SendScreenView(string name);
        void SendPage(string pageTitle);
        void SendUrl(string url);

        void SendEvent(string cat, string action,
                               string label = null, long? value = null);

        void SetCustomDimension(int flag, string value);
        void SetAppVersion(string version);
        /// <summary>
        /// When methodName is omitted, CallerMemberName makes the compiler pass the calling
        /// member's name. The generic overload has no className, and the other overload takes it as
        /// a string.
        /// </summary>
        void SendError<T>(ErrorBuilder error, [CallerMemberName] string methodName = "");

        void SendError(ErrorBuilder error, string className, [CallerMemberName] string methodName = "");
    }
}
