/*
 * Reply shape pairing a component and an activity with the Exists flag, all preserved.
 */
using Android.Runtime;

namespace AlriRo.Requests
{
    [Preserve(AllMembers = true)]
    internal class ANSharpRequestDataResponse
    {
		public string Component { get; set; }
		public string ComponentActivity { get; set; }
		public bool Exists { get; set; }
	}
}
