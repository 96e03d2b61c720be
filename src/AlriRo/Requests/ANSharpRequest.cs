/*
 * Four string fields naming a request, its action, its data and its callback, all kept by
 * Preserve.
 */
using Android.Runtime;

namespace AlriRo.Requests
{
    [Preserve(AllMembers = true)]
    internal class ANSharpRequest
    {
        public string Name { get; set; }
        public string Action { get; set; }
        public string Data { get; set; }
        public string Callback { get; set; }
    }
}
