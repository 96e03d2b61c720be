/*
 * Two lowercase-named string fields for an auth request, kept by Preserve.
 */
using Android.Runtime;

namespace AlriRo.Requests
{
    [Preserve(AllMembers = true)]
    internal class AnAuthRequest
    {
        public string url { get; set; }
        public string catchType { get; set; }
    }
}
