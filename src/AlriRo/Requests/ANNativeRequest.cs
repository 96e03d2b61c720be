using Android.Runtime;

namespace AlriRo.Requests
{
    /// <summary>
    /// The request object for our bridge
    /// </summary>
    [Preserve(AllMembers = true)]
    internal class ANNativeRequest
    {
        public string Action { get; set; }
        public string Data { get; set; }
    }
}
