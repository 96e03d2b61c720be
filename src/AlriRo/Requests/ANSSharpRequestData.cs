using Android.Runtime;

namespace AlriRo.Requests
{
    /// <summary>
    /// Payload for a share request. With no Component, the user picks the target app.
    /// </summary>
    [Preserve(AllMembers = true)]
    internal class ANSSharpRequestData
    {
        public string Type { get; set; } //Text or Image
        public string Text { get; set; } //Text for both types
        public string ImageUri { get; set; } //URI of Image
        public string Component { get; set; } //Component to decide app to open (Optional)
        public string ComponentActivity { get; set; } //Activity to start app directly (Optional)
    }
}
