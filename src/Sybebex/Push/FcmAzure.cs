/*
 * Registers the device's stored FCM token with an Azure notification hub under a set of tags, and
 * turns incoming FCM data messages into a local Android notification. Registration reads the hub
 * settings from the current app info. It also needs the token that the FCM services save under
 * "FCM Token", so a token must be stored before registration can succeed. HandleNotification saves
 * the latest push as JSON and raises a persisted counter that is shown as the app badge. It then
 * either gives the notification an intent that opens MainActivity, or calls showPush on
 * currentActivity when that is set and the push id is positive.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using AlriRo.AppInfo;
using AlriRo.PeristentLayer;
using AlriRo;

//https://azure.microsoft.com/en-us/documentation/articles/notification-hubs-xamarin-android-get-started/

namespace Sybebex.Push
{
	public static class FcmAzure
	{
		const string TAG = "FcmAzure";
		const string KEY_TAGS = "tags";

		/// <summary>
		/// When this is non-null and a push with a positive id arrives, HandleNotification calls
		/// showPush on it directly instead of attaching a launch intent.
		/// </summary>
		public static MainActivity currentActivity = null;

		/// <summary>
		/// Runs the blocking registration on a thread-pool thread, and ConfigureAwait(false) lets
		/// the continuation resume on any context.
		/// </summary>
		public static async Task RegisterAzureAsync(Context context, IEnumerable<string> tags = null)
		{
			await Task.Run(() => {
				RegisterAzure(context, tags);
			}).ConfigureAwait(false);
		}

		public static void RegisterAzure(Context context, IEnumerable<string> tags = null)
		{
			// Each precondition failure is logged and returns without throwing, so callers cannot
			// tell that registration was skipped.
			AppInfoXML appXml = AppC.core.CurrentAppInfo;
			if (appXml == null) {
				TraceLog.Verbose(TAG, "RegisterAzure failed: App info is null.");
				return;
			}
			if (string.IsNullOrWhiteSpace(appXml.AzureConnectionString)) {
				TraceLog.Verbose(TAG, "RegisterAzure failed: No AzureConnectionString provided in app info.");
				return;
			}
			List<string> allTags = new List<string>();
			if (tags != null) {
				allTags.AddRange(tags);
			}
				// Given tags replace the saved set after de-duplication, while null tags reuse the
				// saved set. For example, ["a","b","a"] saves and registers ["a","b"], and an
				// empty non-null list saves an empty set.
				string[] paramTags = null;
				if (tags != null) {
					PersistentLayer.Instance.Edit()
						.PutStringSet(KEY_TAGS, tags.Distinct().ToList())
						.Commit();
				} else {
					var savedTags = PersistentLayer.Instance.GetStringSet(KEY_TAGS, null);
					if (savedTags != null) {
						allTags.AddRange(savedTags.Distinct());
					}
				}
				paramTags = allTags?.Distinct().ToArray();
			var token = PersistentLayer.Instance.GetString("FCM Token");
			if (string.IsNullOrWhiteSpace(token)) {
				TraceLog.Verbose(TAG, "RegisterAzure failed: No token provided from persistent layer.");
				return;
			}
			try {
				var hub = new WindowsAzure.Messaging.NotificationHub(appXml.AzureHubPath, appXml.AzureConnectionString, context);
				// With no tags, the token is registered without any tag.
				if (paramTags == null || paramTags.Length == 0) {
					hub.Register(token);
				} else {
					hub.Register(token, paramTags);
				}
			} catch (Exception exc) {
				TraceLog.Unexpected(TAG, exc, nameof(RegisterAzure));
				AppC.Analytics.SendError(ErrorBuilder.New(exc).SetTracked(tags, context), TAG, nameof(RegisterAzure));
			}
		}

		public static void HandleNotification(global::Android.Content.Context context, Firebase.Messaging.RemoteMessage message)
		{
			if (message.Data == null) {
				return;
			}
			// A missing id leaves null, which int.TryParse turns into 0.
			message.Data.TryGetValue("id", out var id);
			message.Data.TryGetValue("exturl", out var exturl);
			// "message" is preferred and "msg" is the fallback. If neither is present, no
			// notification is shown.
			message.Data.TryGetValue("message", out var msgData);
			if (msgData == null) {
				message.Data.TryGetValue("msg", out msgData);
				if (msgData == null) {
					return;
				}
			}
			message.Data.TryGetValue("title", out var title);
			if (title == null) {
				title = context.GetString(Resource.String.app_name);
			}

			int.TryParse(id, out var pushId);
			string pushMessage = msgData;
			if (exturl != null) {
				exturl = exturl.ToLowerInvariant();
			}
			message.Data.TryGetValue("ticker", out var msgTicker);
			message.Data.TryGetValue("url", out var url);

			var pushData = new PushData() {
				Id = pushId,
				Message = pushMessage,
				Url = url
			};
			var pushJson = Newtonsoft.Json.JsonConvert.SerializeObject(pushData);
			// Only the latest push is kept, because each one overwrites "pushData".
			PersistentLayer.Instance.Edit()
				.PutString("pushData", pushJson)
				.Commit();

			NotificationManager notificationManager = context.GetSystemService(Context.NotificationService) as NotificationManager;
			Notification.Builder builder = null;

			// Android O and later need a channel. Creating one whose id already exists does not
			// change the existing channel.
			if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O) {
				#pragma warning disable XA0002
				NotificationChannel channel = new NotificationChannel("@_PACKAGENAME_@", "Default", NotificationImportance.Default);
				channel.EnableLights(true);
				channel.EnableVibration(true);
				channel.LockscreenVisibility = NotificationVisibility.Public;
				notificationManager.CreateNotificationChannel(channel);
				builder = new Notification.Builder(context, channel.Id);
			} else {
				builder = new Notification.Builder(context);
			}

			builder.SetSmallIcon(Android.Resource.Drawable.IcNotificationOverlay);
			builder.SetLargeIcon(global::Android.Graphics.BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.ic_stat_Selnezo_Logo));
			builder.SetContentTitle(title);
			builder.SetContentText(pushMessage);
			builder.SetAutoCancel(true);

			if (pushId > 0) {
				TaskStackBuilder stackBuilder = TaskStackBuilder.Create(context);
				var intent = new Intent(context, typeof(MainActivity));
				intent.PutExtra("showPush", 1);
				// When an activity is current, showPush runs at once and the notification gets no
				// content intent.
				if (currentActivity == null) {
					intent.SetFlags(ActivityFlags.TaskOnHome | ActivityFlags.ClearTop | ActivityFlags.NewTask);
					stackBuilder.AddNextIntent(intent);
					Intent[] intents = stackBuilder.GetIntents();
#pragma warning disable RECS0184
					PendingIntent pendingIntent = PendingIntent.GetActivities(context, 0, intents, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
					builder.SetContentIntent(pendingIntent);
				} else {
					currentActivity.showPush();
				}
			} else {
				// Pushes with an id of 0 or less always get an intent that opens MainActivity, and
				// CancelCurrent replaces any earlier pending intent with request code 0.
				Intent notificationIntent = new Intent(context, typeof(MainActivity));
				notificationIntent.PutExtra("showPush", 1);
#pragma warning disable RECS0184
				var pendingIntent = PendingIntent.GetActivity(context, 0, notificationIntent, PendingIntentFlags.CancelCurrent | PendingIntentFlags.Mutable);
				builder.SetContentIntent(pendingIntent);
			}
			var textStyle = new Notification.InboxStyle();
			textStyle.SetBigContentTitle(title);
			// A line is emitted once the buffer plus the next word would pass 40 characters,
			// counting trailing spaces. A 38-character word leaves 39 in the buffer, so a
			// following 2-letter word (39+2=41) starts a new line. A single overlong word still
			// gets its own line because the buffer is empty.
			var charsPerLine = 40;
			var words = pushMessage.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			var sb = new System.Text.StringBuilder();
			foreach (var word in words) {
				if (sb.Length > 0 && sb.Length + word.Length > charsPerLine) {
					textStyle.AddLine(sb.ToString());
					sb.Clear();
				}
				sb.Append(word).Append(" ");
			}
			if (sb.Length > 0) {
				textStyle.AddLine(sb.ToString());
			}
			builder.SetStyle(textStyle);
			Notification notification = builder.Build();

			// This counter goes up by one for each notification shown, and it becomes the badge
			// number.
			int pushCount = PersistentLayer.Instance.GetInt("Push Log Count") + 1;
			PersistentLayer.Instance.Edit()
				.PutInt("Push Log Count", pushCount)
				.Commit();

			Plugin.Badge.CrossBadge.Current.SetBadge(pushCount);
			TraceLog.Verbose(TAG, "!!!!!!!!!!!!!!!!!Updating badge count");

			// Using the fixed id 1 makes each push replace the previous notification.
			notificationManager.Notify(1, notification);

			AppC.Analytics.PushNotification("Push", "Messages", "Received", pushId);
		}
	}
}
