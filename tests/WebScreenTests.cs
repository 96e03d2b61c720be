/*
 * Drives the app's web screens through the Phone harness: Tap, Start and Phone.Do each return the
 * event lines recorded during one action, and Phone.Has checks that a line is among them. The
 * tests cover ASideWeb's header and offline handling, BSideWeb's tenant header and footer routing,
 * a footer that fails to load, and SettingsWeb's own bridge commands. The device Online flag, the
 * permission sets and the shared app info are changed by some tests and put back before those
 * tests end.
 */
using System.IO;
using System.Linq;
using Android.Content;
using AlriRo.AppInfo;
using Sybebex.Activities;
using Xunit;

/// <summary>ASideWeb, BSideWeb with its footer, SettingsWeb, worked on the device.</summary>
public class WebScreenTests
{
    /// <summary>
    /// Given a url, the named view is handed that url to navigate to; without one, the view itself
    /// is tapped.
    /// </summary>
    static string[] Tap(string view, string url = null) => Phone.Do(() => Phone.Device.Tap(url, view));

    /// <summary>
    /// Starting an activity from the application context rather than from an activity needs the
    /// NewTask flag on Android.
    /// </summary>
    static string[] Start(Intent intent) => Phone.Do(() => Android.App.Application.Context.StartActivity(intent.AddFlags(ActivityFlags.NewTask)));

    static Intent Screen<T>() => new Intent(Android.App.Application.Context, typeof(T));

    [Fact]
    public void ASideWebTitlesGoesBackRefreshesAndShowsTheOfflinePage()
    {
        Phone.Dashboard();
        // The page title is cut short and ends with "..." once it is too long for the header.
        var events = Phone.Do(() => Phone.Device.Tap("native:asideweb"));
        Phone.Has(events, "[load] webView https://www.example.com/");
        Phone.Has(events, "[text] page_title: https://www.ex...");
        Phone.Has(Start(Screen<ASideWeb>().PutExtra("url", "file:///android_asset/baseFiles/Error/NoInternet.html")), "[text] page_title: No Internet");

        // Reaching a second page shows the header back button, and pressing it returns to the
        // offline page loaded just before.
        Phone.Has(Tap("webView", "https://a.example.com/2"), "[view] headerBackButton Visible");
        Phone.Has(Tap("headerBackButton"), "[load] webView file:///android_asset/baseFiles/Error/NoInternet.html");
        Phone.Has(Tap("extendedWebViewRefresher"), "[load] webView file:///android_asset/baseFiles/Error/NoInternet.html");

        // While offline, navigation loads the offline page instead; back online, refresh loads the
        // url that failed, a.example.com/3, rather than reloading the offline page.
        Phone.Device.Online = false;
        Phone.Has(Tap("webView", "https://a.example.com/3"), "[load] webView file:///android_asset/baseFiles/Error/NoInternet.html");
        Phone.Device.Online = true;
        Phone.Has(Tap("extendedWebViewRefresher"), "[load] webView https://a.example.com/3");

        Phone.Has(Phone.Do(Phone.Device.Back), "[load] webView file:///android_asset/baseFiles/Error/NoInternet.html");
        // Two ASideWeb screens are open, one from the dashboard tap and one started with the url
        // extra, so close finishes one and back finishes the other.
        Phone.Has(Tap("headerCloseButton"), "[finish] ASideWeb");
        Phone.Has(Phone.Do(Phone.Device.Back), "[finish] ASideWeb");
    }

    [Fact]
    public void BSideWebShowsTheTenantItsIconAndFooterAndWorksItsButtons()
    {
        Phone.Open("com.sybebex.app://open?Id=1");
        // Deleting both the cached icon file and its FileManager row makes the next open download
        // the icon again, which the single GET below confirms.
        File.Delete(Path.Combine(Phone.Home, "1", "TenantIcon"));
        Phone.Sql("DELETE FROM FileManager WHERE Type = ?", AlriRo.TelmeZa.Tables.FileType.TenantIcon);
        // The stored count reaches the footer as showCounter('3').
        Phone.Prefs.Edit().PutInt("Push Log Count", 3).Commit();
        string[] events = null;
        // ServerLines gathers the server requests made during the action, while the screen's own
        // events are kept through the closure.
        var server = Phone.ServerLines(() => events = Phone.Do(() => Phone.Device.Tap("native:bsideweb")));
        Phone.Has(events, "[load] ContentWebView https://harbour.example.com/");
        Phone.Has(events, "[text] tenantName: Harbour Stre...");
        Phone.Has(events, "[image] tenantIcon " + Path.Combine(Phone.Home, "1", "TenantIcon"));
        Phone.Has(events, "[load] FooterWebView " + Phone.Url("footer/index.html"));
        Phone.Has(events, "[script] FooterWebView showCounter('3')");
        Assert.Single(server, l => l.Contains("GET /images/icon-1.png"));
        Phone.Has(Tap("tenantIcon"), "[finish] BSideWeb");
        // Opening again with the icon now stored makes no new request for it.
        Assert.DoesNotContain(Phone.ServerLines(() => Phone.Do(() => Phone.Device.Tap("native:bsideweb"))), l => l.Contains("GET /images/icon-1.png"));

        Phone.Has(Tap("settingsButton"), "[activity] SettingsWeb");
        Phone.Device.Back();
        // An offline load hides the footer, and refreshing once back online reloads the failed url
        // and shows the footer again.
        Phone.Device.Online = false;
        events = Tap("ContentWebView", "https://b.example.com/");
        Phone.Has(events, "[load] ContentWebView file:///android_asset/baseFiles/Error/NoInternet.html");
        Phone.Has(events, "[view] FooterWebView Gone");
        Phone.Device.Online = true;
        events = Tap("extendedWebViewRefresher");
        Phone.Has(events, "[load] ContentWebView https://b.example.com/");
        Phone.Has(events, "[view] FooterWebView Visible");

        Phone.Has(Phone.Do(Phone.Device.Back), "[load] ContentWebView file:///android_asset/baseFiles/Error/NoInternet.html");
        Phone.Has(Tap("tenantIcon"), "[finish] BSideWeb");
        Phone.Do(() => Phone.Device.Tap("native:bsideweb"));
        // After a fresh open, the first back only warns with a toast and the second exits the app
        // with code 0.
        Phone.Has(Phone.Do(Phone.Device.Back), "[toast] Press back again to close");
        Phone.Has(Phone.Do(Phone.Device.Back), "[exit] 0");
    }

    [Fact]
    public void BSideWebWithoutATenantShowsTheAppAndItsFooterAndAsksForSms()
    {
        Phone.Dashboard();
        var events = Phone.Do(() => Phone.Device.Tap("native:bsideweb"));
        // With no tenant opened, the header falls back to the app's own name and icon.
        Phone.Has(events, "[text] tenantName: Sybebex");
        Phone.Has(events, "[image] tenantIcon AppIcon");
        Phone.Has(events, "[load] FooterWebView " + Phone.Url("footer/index.html"));
        var bside = (BSideWeb)Phone.Device.TopActivity;

        // The first call requests the permission directly; once a rationale is due, a Notice
        // dialog comes first and its OK makes the request; once granted, neither is shown.
        Phone.Has(Phone.Do(() => Phone.Device.Post(() => bside.AskForSMSPermssion())), "[permission] request android.permission.SEND_SMS");
        Phone.Device.RationalePermissions.Add(Android.Manifest.Permission.SendSms);
        Phone.Has(Phone.Do(() => Phone.Device.Post(() => bside.AskForSMSPermssion())), "[dialog] Notice: Allow sending SMS to continue [OK]");
        Phone.Has(Phone.Do(() => Phone.Device.LastDialog.PressPositive()), "[permission] request android.permission.SEND_SMS");
        Phone.Device.GrantedPermissions.Add(Android.Manifest.Permission.SendSms);
        Assert.DoesNotContain(Phone.Do(() => Phone.Device.Post(() => bside.AskForSMSPermssion())), e => e.StartsWith("[permission]") || e.StartsWith("[dialog]"));
        Phone.Device.RationalePermissions.Clear();
        Phone.Device.GrantedPermissions.Clear();

        // A null ShareContent gives the nothing-to-share toast; UpdateAppInfo reloads the app info
        // afterwards so later tests see it intact.
        AppC.core.CurrentAppInfo.ShareContent = null;
        Phone.Has(Tap("FooterWebView", "native:share"), "[toast] There is nothing to share");
        AppC.core.UpdateAppInfo();

        // Back before the delayed layout of a screen opened without the dashboard.
        var early = Phone.Watch();
        Android.App.Application.Context.StartActivity(Screen<BSideWeb>().PutExtra("NoIonic", true).AddFlags(ActivityFlags.NewTask));
        Phone.Device.Back();
        Phone.Has(Phone.Until(early, "[text] tenantName"), "[toast] Press back again to close");
    }

    [Fact]
    public void TheFooterRoutesEachTapOnceItHasLoaded()
    {
        Phone.Open("com.sybebex.app://open?Id=1");
        Phone.Do(() => Phone.Device.Tap("native:bsideweb"));
        string[] Footer(string url) => Tap("FooterWebView", url);

        // Web urls load in the content view, tel and mailto become VIEW and SEND intents, and a
        // map: prefix becomes a maps place url.
        Phone.Has(Footer("https://f.example.com/"), "[load] ContentWebView https://f.example.com/");
        Phone.Has(Footer("tel:555"), "[intent] android.intent.action.VIEW tel:555");
        Phone.Has(Footer("mailto:x@example.com"), "[intent] android.intent.action.SEND type=message/rfc822 android.intent.extra.EMAIL=[x@example.com]");
        Phone.Has(Footer("map:Harbour"), "[load] ContentWebView https://www.google.com/maps/place/Harbour");
        // The sms body ends with the tenant's site, while the share text ends with a separate link
        // url.
        Phone.Has(Footer("native:sms"), "[intent] android.intent.action.SENDTO smsto: sms_body=Welcome to the Sybebex, Harbour Street Market. App ID# 1. Get the app at https://harbour.example.com/");
        Phone.Has(Footer("native:share"), "[intent] android.intent.action.CHOOSER android.intent.extra.INTENT={android.intent.action.SEND type=text/plain android.intent.extra.TEXT=Welcome to the Sybebex, Harbour Street Market. App ID# 1. Get the app at  https://link.example.com/harbour}");
        // Camera with no email query value only logs a warning.
        Phone.Has(Footer("native:camera"), "[log] W/FooterWebView: Camera action has no email specified, ignoring");
        Phone.Has(Footer("native:browse/www.example.org"), "[customtab] http://www.example.org");
        Assert.DoesNotContain(Footer("native:browse"), e => e.StartsWith("[customtab]"));
        Phone.Has(Footer("native:rate"), "[intent] android.intent.action.VIEW market://details?id=com.sybebex.app");
        // These two actions produce nothing beyond the tap itself.
        Assert.All(Footer("native:tenantlist").Concat(Footer("native:pushcat")), e => Assert.StartsWith("[tap]", e));
        Phone.Has(Footer("native:open/https://other.example.com/"), "[load] ContentWebView https://other.example.com/");

        Phone.Has(Footer("native:pushlog"), "[activity] SettingsWeb url=file://" + Phone.Live + "/index.html#/PushLog");
        Phone.Device.Back();
        // The ionic data /index.html#/Orders is appended to the file url under Phone.Live, and the
        // event action is the part after #/, here Orders.
        var events = Footer("native:ionic//index.html#/Orders");
        Phone.Has(events, "[activity] SettingsWeb url=file://" + Phone.Live + "/index.html#/Orders");
        Phone.Hit(events, "YOUR_AN_TRACKING_ID", "t=event ec=Footer ea=Orders el=/index.html#/Orders");
        Phone.Device.Back();
        // Without a #/ part, the action is the file name instead, here orders.html.
        Phone.Hit(Footer("native:ionic//orders.html"), "YOUR_AN_TRACKING_ID", "t=event ec=Footer ea=orders.html el=/orders.html");
        Phone.Device.Back();
        Phone.Has(Footer("native:home"), "[finish] BSideWeb");
    }

    [Fact]
    public void AFooterThatFailsIsBlankedAndHidden()
    {
        // App 7's info is served pointing the footer at a missing page, only for the using block.
        var info = File.ReadAllText(Phone.ServerFile("apps/7/appinfo.json")).Replace("footer/index.html", "footer/missing.html");
        using (Phone.ServerData("apps/7/appinfo.json", info))
        {
            Phone.Dashboard();
            Phone.Device.Online = false;
            var events = Phone.Do(() => Phone.Device.Tap("native:bsideweb"));
            Phone.Device.Online = true;
            // A footer that fails to load is blanked to about:blank and hidden.
            Phone.Has(events, "[load] FooterWebView about:blank");
            Phone.Has(events, "[view] FooterWebView Gone");
        }
        // Reloads the app info after the served override is gone.
        AppC.core.UpdateAppInfo();
    }

    [Fact]
    public void SettingsWebOpensItsPageAndRunsItsOwnBridgeCommands()
    {
        Phone.Dashboard();
        // An id extra opens PushDetails with that pid and hides the progress frame.
        var events = Start(Screen<SettingsWeb>().PutExtra("id", 5));
        Phone.Has(events, "[load] ionicView file://" + Phone.Live + "/index.html#/PushDetails/?pid=5");
        Phone.Has(events, "[view] IonicProgFrame Gone");
        // Here an sms: link opens SENDTO with a bare smsto:, and browse passes the host through
        // unchanged.
        Phone.Has(Tap("ionicView", "sms:5550101"), "[intent] android.intent.action.SENDTO smsto:");
        Phone.Has(Tap("ionicView", "native:browse/www.example.org"), "[customtab] www.example.org");
        Tap("ionicView", "native:externalauth/{\"url\":\"https://signin.example/login\"}");
        // An externalauth command leaves no authprocess preference behind.
        Assert.False(Phone.Prefs.HasKey("authprocess"));
        Phone.Has(Tap("ionicView", "native:close"), "[finish] SettingsWeb");
        Phone.Has(Start(Screen<SettingsWeb>().PutExtra("url", "https://s.example.com/")), "[load] ionicView https://s.example.com/");
        Phone.Device.Back();

        Phone.Do(() => Phone.Device.Tap("native:settings"));
        // A flip from settings opens BSideWeb and finishes MainActivity.
        var flipped = Phone.Sharp("bsideflip", "2", "flip");
        Phone.Has(flipped, "[activity] BSideWeb");
        Phone.Has(flipped, "[finish] MainActivity");
        Tap("settingsButton");

        // With Flipped cleared, asideflip plays the reverse slide, sets Flipped, drops the current
        // tenant and loads MasterDashboard.
        Phone.Forget("Flipped");
        Phone.Has(Phone.Sharp("asideflip"), "[transition] slide_reverse_foward_in slide_reverse_foward_out");
        Assert.True(Phone.Prefs.GetBool("Flipped", false));
        Assert.False(Phone.Prefs.HasKey("current tenant"));
        Phone.Has(Phone.Until(Phone.Watch(), "[load] ionicView"), "[load] ionicView file://" + Phone.Live + "/index.html#/MasterDashboard");
    }
}
