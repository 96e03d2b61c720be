/*
 * Handles FCM callbacks. New tokens are saved under "FCM Token" for later hub registration, and
 * every incoming message goes to FcmAzure.HandleNotification.
 */
using Android.App;
using Firebase.Messaging;

using AlriRo.PeristentLayer;
using AlriRo;

namespace Sybebex.Push {
	[Service(Exported = true), IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
	public class FcmService : FirebaseMessagingService {
		const string TAG = "FcmService";

		public override void OnNewToken(string token) {
			// Get updated InstanceID token.
			TraceLog.Verbose(TAG, "!!!Current Firebase token refreshed");
			// Only stores the token. The hub keeps the old registration until RegisterAzure runs
			// again.
			PersistentLayer.Instance.Edit()
				.PutString("FCM Token", token)
				.Commit();
		}

		public override void OnMessageReceived(RemoteMessage message) {
			// Ensure proper context for garbage collection
			FcmAzure.HandleNotification(Application.Context, message);
		}
	}
}
