/*
 * Exercises push handling and analytics on the running app through the test device: token storage
 * and refresh, hub registration with tags, incoming pushes and notification taps, and the hits
 * each analytics method sends. Push delivers a message as key=value pairs and waits until a
 * notification event appears; tests that expect no notification use Phone.Do, which only waits for
 * idle. The analytics object and app info last for the whole process. Tests that change the app
 * version, the hub connection string or the tracking flag therefore set them back afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlriRo;
using AlriRo.AppInfo;
using Sybebex.Push;
using Xunit;

public class PushAnalyticsTests
{
    /// <summary>
    /// Each pair is split at its first '=' only, so a value containing '=' stays whole. A repeated
    /// key makes ToDictionary throw.
    /// </summary>
    static string[] Push(params string[] pairs)
    {
        var events = Phone.Watch();
        Phone.Device.Push(pairs.Select(p => p.Split('=', 2)).ToDictionary(kv => kv[0], kv => kv[1]));
        // Until waits up to 15 s for a notification event. The returned array still holds every
        // event since the watch began.
        Phone.Until(events, "[notification]");
        return events();
    }

    [Fact]
    public void TheTokenIsStoredAtLaunchAndOnRefresh()
    {
        Phone.Dashboard();
        // At launch, the token the device issued, read from its fcm_token file, is stored in the
        // preferences.
        Assert.Equal(File.ReadAllText(Path.Combine(Phone.Device.DataFolder, "fcm_token")), Phone.Prefs.GetString("FCM Token", null));
        Firebase.Iid.FirebaseInstanceId.Instance.Token = "refreshed-token";
        // A token refresh copies the new token into the preferences, and the Open that follows
        // lets the app settle again.
        new FcmIIDService().OnTokenRefresh();
        Assert.Equal("refreshed-token", Phone.Prefs.GetString("FCM Token", null));
        Phone.Open();
    }

    [Fact]
    public void RegistrationSavesTheTagsGivenOrReusesTheSavedOnesAndStopsQuietlyWithoutAToken()
    {
        var launch = Phone.Watch();
        Phone.Dashboard();
        // Waits for the launch's own registration so that it cannot mix with the calls below.
        Phone.Until(launch, "[hub]");
        var context = Android.App.Application.Context;
        var token = Phone.Prefs.GetString("FCM Token", null);
        // A duplicate tag is sent only once, in the order given: tenant_1,news.
        Phone.Has(Phone.Do(() => FcmAzure.RegisterAzure(context, new[] { "tenant_1", "news", "tenant_1" })), "[hub] sybebex-hub " + token + " tenant_1,news");
        // The saved tag set does not keep order, so it is sorted before the comparison.
        Assert.Equal(new[] { "news", "tenant_1" }, Phone.Prefs.GetStringSet("tags", null).OrderBy(t => t));
        // A call without tags reuses the saved set.
        Phone.Has(Phone.Do(() => FcmAzure.RegisterAzure(context)), "[hub] sybebex-hub " + token + " tenant_1,news");

        // Without a token, registration stops with no hub call and no crash.
        Phone.Forget("FCM Token");
        Assert.DoesNotContain(Phone.Do(() => FcmAzure.RegisterAzure(context)), e => e.StartsWith("[hub]"));
        Phone.Open();
        // With no hub connection string, registration also stops. UpdateAppInfo then reloads the
        // real app info.
        AppC.core.CurrentAppInfo.AzureConnectionString = null;
        Assert.DoesNotContain(Phone.Do(() => FcmAzure.RegisterAzure(context)), e => e.StartsWith("[hub]"));
        AppC.core.UpdateAppInfo();
    }

    [Fact]
    public void APushIsKeptNotifiedCountedAndShownAtOnceOnTheOpenDashboard()
    {
        Phone.Dashboard();
        // Resets the push count so that the two pushes below give exactly 2.
        Phone.Prefs.Edit().PutInt("Push Log Count", 0).Commit();
        var events = Push("id=7", "title=Hello", "message=We open at nine on Sunday", "url=#/Push");
        Phone.Has(events, "[notification] Hello: We open at nine on Sunday");
        Phone.Has(events, "[badge] 1");
        // Each received push sends an event hit with the push's id as its value.
        Phone.Hit(events, "YOUR_AN_TRACKING_ID", "t=event ec=Push ea=Messages el=Received ev=7");
        // The dashboard is open, so the modal is shown at once. Its payload carries the message
        // and url, a null title and showMessage false.
        Phone.Has(events, "[script] ionicView window.pushModal.show('{\"id\":7,\"title\":null,\"message\":\"We open at nine on Sunday\",\"url\":\"#/Push\",\"showMessage\":false}')");

        // With no title, the app's name is used, and msg is accepted as the message key.
        Phone.Has(Push("id=8", "msg=Fresh fish"), "[notification] Sybebex: Fresh fish");
        Assert.Equal(2, Phone.Prefs.GetInt("Push Log Count", 0));
        // A push with no message raises no notification.
        Assert.DoesNotContain(Phone.Do(() => Phone.Device.Push(new Dictionary<string, string> { ["id"] = "9", ["title"] = "Nothing" })), e => e.StartsWith("[notification]"));
    }

    [Fact]
    public void TappingTheNotificationOpensTheLinkOrThePushModalOnce()
    {
        Phone.Dashboard();
        Push("id=0", "message=Tap me", "url=https://harbour.example.com/tap");
        // Tapping a push with an http URL opens that URL in the web activity and removes pushData.
        var events = Phone.Do(Phone.Device.TapNotification);
        Phone.Has(events, "[activity] MainActivity showPush=1");
        Phone.Has(events, "[activity] ASideWeb url=https://harbour.example.com/tap");
        Assert.False(Phone.Prefs.HasKey("pushData"));
        Phone.Device.Back();

        // Two more presses of Back reach the app's exit with code 0, so the next push and tap
        // start from a closed app.
        Phone.Do(Phone.Device.Back);
        Phone.Has(Phone.Do(Phone.Device.Back), "[exit] 0");
        Push("id=5", "message=Modal please", "url=#/Modal");
        // A URL starting with "#/" shows the push modal instead of a web page.
        Phone.Has(Phone.Do(Phone.Device.TapNotification), "[script] ionicView window.pushModal.show(");
        Assert.False(Phone.Prefs.HasKey("pushData"));
        // A second tap opens nothing, because pushData was already used and removed.
        Assert.DoesNotContain(Phone.Do(Phone.Device.TapNotification), e => e.StartsWith("[activity]"));
    }

    [Fact]
    public void InboxLinesHoldAboutFortyCharacters()
    {
        Phone.Dashboard();
        // The words have 10, 10, 10, 7 and 5 letters, then one of 45 and one of 1. The first four
        // fill 10+1+10+1+10+1+7 = 40 characters, eeeee starts a new line, the long word gets a
        // line of its own without being split, and g comes last.
        var words = "aaaaaaaaaa bbbbbbbbbb cccccccccc ddddddd eeeee " + new string('f', 45) + " g";
        Phone.Has(Push("message=" + words), "[notification] Sybebex: " + words + " | aaaaaaaaaa bbbbbbbbbb cccccccccc ddddddd | eeeee | " + new string('f', 45) + " | g");
    }

    [Fact]
    public void AnExceptionTheAppDoesNotCatchReachesAnalytics()
    {
        Phone.Dashboard();
        var events = Phone.Watch();
        // Data without a colon ends in an IndexOutOfRangeException that the app does not catch.
        // The tap is sent directly instead of through Phone.Sharp, whose crash check would fail
        // the test.
        Phone.Device.Tap("native:ansharp/{\"Action\":\"trackcustom\",\"Data\":\"nocolon\"}");
        Phone.Device.WaitIdle();
        Assert.Contains(events(), e => e.StartsWith("[analytics] YOUR_AN_TRACKING_ID ") && e.Contains(" Method: UnhandledException ") && e.Contains(" Type: IndexOutOfRangeException "));
        Phone.Has(events(), "[crash] IndexOutOfRangeException");
    }

    /// <summary>
    /// The error report names the calling class and method, PushAnalyticsTests and Caller, as the
    /// exception hit below expects.
    /// </summary>
    static void Caller() => AppC.Analytics.SendError<PushAnalyticsTests>(ErrorBuilder.New(new InvalidOperationException("boom")));

    [Fact]
    public void EveryReportReachesTheAnTrackerAndTheAppsTrackerAsEachMethodSends()
    {
        Phone.Dashboard();
        var analytics = AppC.Analytics;
        // A second tracker id, so that every hit is checked on both trackers.
        analytics.TrackerId = "UA-7-1";
        var events = Phone.Do(() =>
        {
            analytics.SendScreenView("Orders");
            analytics.SendPage("Order list");
            analytics.SendUrl("/orders");
            analytics.SendEvent("Cat", "Act", "Lab", 3);
            analytics.PushNotification("Push", "Messages", "Open", 4);
            Caller();
        });
        foreach (var tracker in new[] { "YOUR_AN_TRACKING_ID", "UA-7-1" })
        {
            Assert.Contains(events, e => e.StartsWith("[analytics] " + tracker + " ") && e.Contains(" cd=Orders ") && e.EndsWith(" t=screenview"));
            Assert.Contains(events, e => e.StartsWith("[analytics] " + tracker + " ") && e.Contains(" dt=Order list "));
            Assert.Contains(events, e => e.StartsWith("[analytics] " + tracker + " ") && e.Contains(" dp=/orders "));
            Phone.Hit(events, tracker, "t=event ec=Cat ea=Act el=Lab ev=3");
            Phone.Hit(events, tracker, "t=event ec=Push ea=Messages el=Open ev=4");
            // The exception description lists the app id, version, class, method, parameters,
            // tracked values, message and type.
            Assert.Contains(events, e => e.StartsWith("[analytics] " + tracker + " ") && e.Contains(" t=exception exf=0 exd=AppId: 7 Version: 1.0 Description: No description. Class: PushAnalyticsTests Method: Caller Parameters: None. Tracked values: None tracked. Message: boom Type: InvalidOperationException"));
        }
        Phone.Has(events, "[firebase] event screen_view screen_name=Orders");
        Phone.Has(events, "[firebase] event page_view url=Order list");
        Phone.Has(events, "[firebase] event send_url url=/orders");
        Phone.Has(events, "[firebase] event screen_event action=Act label=Lab value=3 category=Cat");
        Phone.Has(events, "[firebase] event push_event action=Messages label=Open value=4 category=Push");
        Phone.Has(events, "[firebase] event ionic_error app_error_name=Caller app_info=AppId: 7 Version: 1.0");
        Phone.Has(events, "[firebase] property app_error_name=Caller");
    }

    [Fact]
    public void WithTrackingOffTheAppsTrackerGetsNoHitAndTheOthersGetThemAll()
    {
        Phone.Dashboard();
        var analytics = AppC.Analytics;
        analytics.TrackerId = "UA-7-1";
        // A new analytics object sees the id just set, so the tracker id is shared rather than
        // held per object.
        Assert.Equal("UA-7-1", new Sybebex.DroidAnalytics().TrackerId);
        // Turns tracking off for the app's tracker. The finally block restores it, along with the
        // app version, for later tests.
        AppC.core.CurrentAppInfo.EnableGATrackingIDAndroid = false;
        try
        {
            var events = Phone.Do(() =>
            {
                analytics.SetAppVersion("2.0");
                analytics.SendEvent("Cat", "Off");
                analytics.PushNotification("Push", "Off");
                analytics.SendEvent("Cat", "Off");
                analytics.SendScreenView("Off");
                analytics.SendCustom2("off:1");
            });
            Phone.Hit(events, "YOUR_AN_TRACKING_ID", "t=event ec=Cat ea=Off");
            Phone.Hit(events, "YOUR_AN_TRACKING_ID", "t=event ec=Push ea=Off");
            // SetAppVersion shows up as av=2.0 on the fixed tracker's hits.
            Assert.Contains(events, e => e.StartsWith("[analytics] YOUR_AN_TRACKING_ID av=2.0 "));
            Phone.Has(events, "[firebase] event screen_event action=Off category=Cat");
            Phone.Has(events, "[firebase] event push_event action=Off category=Push");
            Assert.DoesNotContain(events, e => e.StartsWith("[analytics] UA-7-1"));
        }
        finally
        {
            AppC.core.CurrentAppInfo.EnableGATrackingIDAndroid = true;
            analytics.SetAppVersion("1.0");
        }
    }

    [Fact]
    public void SendCustom2KeepsPairsAndTheLastOfARepeatedKey()
    {
        Phone.Dashboard();
        AppC.Analytics.TrackerId = "UA-7-1";
        // Keys no other test sets: the app's GA tracker keeps the values set on it for the process.
        var events = Phone.Do(() => AppC.Analytics.SendCustom2("x:1;y;x:2:z;w:3"));
        Phone.Has(events, "[firebase] event ionic_custom2 x=2 w=3");
        Assert.Contains(events, e => e.StartsWith("[analytics] UA-7-1 ") && e.Contains(" x=2 w=3 ") && e.EndsWith(" t=screenview"));
    }
}
