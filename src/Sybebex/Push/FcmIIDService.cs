/*
 * Saves the refreshed Firebase instance-ID token under "FCM Token", which is the key
 * FcmAzure.RegisterAzure reads. This service does not re-register with the hub itself.
 */
using Android.App;
using Firebase.Iid;

using AlriRo.PeristentLayer;
using AlriRo;

namespace Sybebex.Push {
	[Service(Exported = true), IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
	public class FcmIIDService : FirebaseInstanceIdService {
		const string TAG = "FcmIIDService";
		const string KEY_TAGS = "tags";

		public override void OnTokenRefresh() {
			var refreshedToken = FirebaseInstanceId.Instance.Token;
			TraceLog.Verbose(TAG, "!!!Current Firebase token refreshed");
			PersistentLayer.Instance.Edit()
				.PutString("FCM Token", refreshedToken)
				.Commit();
		}
	}
}
