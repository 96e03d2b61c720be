/*
 * Plain settable fields of one API request, kept from linker trimming by Preserve so that
 * reflection-based serialization still sees them.
 */
using Android.Runtime;

namespace AlriRo.Requests
{
    [Preserve(AllMembers = true)]
    internal class ANApiRequest
    {
        public string Url { get; set; }
        public string Data { get; set; }
        public string Method { get; set; }        
        public string OnSuccess { get; set; }
        public string OnError { get; set; }
        public bool IsCached { get; set; }
        public int ExpireMin { get; set; }
    }
}
