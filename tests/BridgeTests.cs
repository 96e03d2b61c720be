/*
 * Drives the dashboard's bridge on the device: each test taps a URL in the page or sends a command
 * through Phone.Sharp, then looks for event lines such as "[intent] …", "[activity] …" or
 * "[script] ionicView …". The tests cover phone and mail schemes, native: commands, API requests
 * with their cache, SQL calls, tenant flips and favorites, sharing, sign-in, passthru, web links,
 * callback names, the back button, the network label and pushes. State lasts across actions in
 * preferences, SQL tables and server data, so each test starts from Phone.Dashboard or Phone.Open
 * and clears or restores what it relies on. Where an answer arrives later, Phone.Watch is taken
 * before the action and Phone.Until waits for the line.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using AlriRo.AppInfo;
using AlriRo.TelmeZa;
using Newtonsoft.Json;
using Xunit;

/// <summary>The dashboard's bridge: URLs the page navigates to on MainActivity.</summary>
public class BridgeTests
{
    /// <summary>
    /// Hands the tap to Phone.Do and returns the event lines it gives back, for navigations whose
    /// effect is checked right away.
    /// </summary>
    static string[] Tap(string url) => Phone.Do(() => Phone.Device.Tap(url));

    /// <summary>Taps a request whose answer comes back later, and waits for its callback.</summary>
    static string[] Call(string url)
    {
        // The watch starts before the tap, so a callback that arrives quickly is not missed.
        var events = Phone.Watch();
        Phone.Device.Tap(url);
        return Phone.Until(events, "[script] ionicView javascript:");
    }

    [Fact]
    public void SchemesStartTheDialerMailMapsSmsAndTheStore()
    {
        Phone.Dashboard();
        // A bare mailto: sends as message/rfc822; once it has subject and body, the type becomes
        // application/octet-stream with SUBJECT and TEXT extras. An empty sms: still carries the
        // default invite text.
        Phone.Has(Tap("tel:5551234"), "[intent] android.intent.action.VIEW tel:5551234");
        Phone.Has(Tap("mailto:a@example.com"), "[intent] android.intent.action.SEND type=message/rfc822 android.intent.extra.EMAIL=[a@example.com]");
        Phone.Has(Tap("mailto:a@example.com?subject=Hi&body=There"), "[intent] android.intent.action.SEND type=application/octet-stream android.intent.extra.EMAIL=[a@example.com] android.intent.extra.SUBJECT=Hi android.intent.extra.TEXT=There");
        Phone.Has(Tap("sms:"), "[intent] android.intent.action.SENDTO smsto: sms_body=Get the app at https://www.example.com/app");
        Phone.Has(Tap("rate:"), "[intent] android.intent.action.VIEW market://details?id=com.sybebex.app");
        Phone.Has(Tap("map:Main St"), "[activity] ASideWeb url=https://www.google.com/maps/place/Main St");
        // Back leaves the ASideWeb screen opened by the map tap, so the next tap reaches the
        // dashboard again.
        Phone.Device.Back();

        // With the "flip" preference set, the same map tap opens BSideWeb instead of ASideWeb.
        Phone.Prefs.Edit().PutBool("flip", true).Commit();
        Phone.Has(Tap("map:Main St"), "[activity] BSideWeb url=https://www.google.com/maps/place/Main St");
    }

    [Fact]
    public void SchemesInAnyCaseUnknownCommandsAndOtherAppsLinksAreRouted()
    {
        Phone.Dashboard();
        // The "unsafe:" prefix is dropped and the scheme is matched in any case, while the number
        // keeps its case. Another app's link opens in a custom tab, native:ionic/ loads in the
        // dashboard view itself, and an unknown native command opens its remainder ("x") in
        // ASideWeb.
        Phone.Has(Tap("unsafe:TEL:1"), "[intent] android.intent.action.VIEW TEL:1");
        Phone.Has(Tap("whatsapp://send"), "[customtab] whatsapp://send");
        Phone.Has(Tap("native:ionic/x"), "[load] ionicView native:ionic/x");
        Phone.Has(Tap("native:unknown/x"), "[activity] ASideWeb url=x");
    }

    [Fact]
    public void NativeCommandsOpenScreensTabsAndShares()
    {
        Phone.Dashboard();
        Phone.Has(Tap("native:share"), "[intent] android.intent.action.CHOOSER android.intent.extra.INTENT={android.intent.action.SEND type=text/plain android.intent.extra.TEXT=Get the app at https://www.example.com/app}");
        Phone.Has(Tap("native:browse/https://browse.example.com/"), "[customtab] https://browse.example.com/");
        Phone.Has(Tap("native:externalbrowser/https://ext.example.com/"), "[intent] android.intent.action.VIEW https://ext.example.com/");
        Phone.Has(Tap("native:view/https://view.example.com/"), "[activity] ASideWeb url=https://view.example.com/");
        Phone.Device.Back();
        Phone.Has(Tap("native:asideweb"), "[activity] ASideWeb");
        Phone.Device.Back();
        Phone.Has(Tap("native:settings"), "[activity] SettingsWeb");
        Phone.Device.Back();
        Phone.Has(Tap("native:bsideweb"), "[activity] BSideWeb");

        // Opening the deep link makes tenant 1 current, so the share and SMS texts switch from the
        // generic invite to the tenant's welcome text with its own links.
        Phone.Open("com.sybebex.app://open?Id=1");
        Phone.Has(Tap("native:share"), "[intent] android.intent.action.CHOOSER android.intent.extra.INTENT={android.intent.action.SEND type=text/plain android.intent.extra.TEXT=Welcome to the Sybebex, Harbour Street Market. App ID# 1. Get the app at  https://link.example.com/harbour}");
        Phone.Has(Tap("sms:"), "[intent] android.intent.action.SENDTO smsto: sms_body=Welcome to the Sybebex, Harbour Street Market. App ID# 1. Get the app at https://harbour.example.com/");
        // With a tenant, native:pushlog starts the fade-out of the root view and leaves the "flip"
        // preference true.
        Phone.Has(Tap("native:pushlog"), "[animation] root fadeOut");
        Assert.True(Phone.Prefs.GetBool("flip", false));
    }

    [Fact]
    public void AnRequestCallsBackByStatusAndAnswersFromTheCacheWhileItLasts()
    {
        Phone.Dashboard();
        // Builds an anrequest command whose URL points at the data server; ExpireMin 5 sets how
        // long a cached answer is used.
        string Request(string method, string path, bool cached = false) =>
            "native:anrequest/" + JsonConvert.SerializeObject(new { Url = Phone.Url(path), Method = method, Data = "{}", OnSuccess = "ok", OnError = "bad", IsCached = cached, ExpireMin = 5 });

        // The callback is chosen by status: tenant 1 answers 200, so ok gets the JSON; tenant 42
        // has no file and answers 404, so bad gets an empty string; PUT answers 405; the POST body
        // "{}" has no Label, so the tracking handler throws and the server answers 500.
        Phone.Has(Call(Request("GET", "apps/7/tenants/1")), "[script] ionicView javascript:ok(\"{");
        Phone.Has(Call(Request("GET", "apps/7/tenants/42")), "[script] ionicView javascript:bad(\"\")");
        Phone.Has(Call(Request("PUT", "apps/7/tenants/1")), "[script] ionicView javascript:bad(");
        Phone.Has(Call(Request("POST", "apps/7/tenants/0/createtrackingentry")), "[script] ionicView javascript:bad(");

        // Clearing ApiCall first makes the first cached request go to the server: one server line,
        // then none while the entry is under 5 minutes old. Backdating CallDate by 6 minutes
        // passes ExpireMin 5, so the third request fetches again.
        Phone.Sql("DELETE FROM ApiCall");
        var fetched = Phone.ServerLines(() => Call(Request("GET", "apps/7/tenants/2", true)));
        var cached = Phone.ServerLines(() => Phone.Has(Call(Request("GET", "apps/7/tenants/2", true)), "[script] ionicView javascript:ok(\"{"));
        Phone.Sql("UPDATE ApiCall SET CallDate = ?", System.DateTime.UtcNow.AddMinutes(-6));
        var expired = Phone.ServerLines(() => Call(Request("GET", "apps/7/tenants/2", true)));

        Assert.Single(fetched, l => l.Contains("GET /apps/7/tenants/2"));
        Assert.Empty(cached);
        Assert.Single(expired, l => l.Contains("GET /apps/7/tenants/2"));
        var endPoint = Phone.Url("apps/7/tenants/2");
        // After the refetch there is still one row for the endpoint, so an expired entry is
        // replaced rather than added.
        Assert.Single(new TelmeZaUnitOfWork().ApiCall.Find(a => a.EndPoint == endPoint));

        // Another host answers without the app's token.
        var other = new TcpListener(IPAddress.Loopback, 0);
        other.Start();
        var head = Task.Run(() =>
        {
            using var client = other.AcceptTcpClient();
            var buffer = new byte[4096];
            var text = Encoding.ASCII.GetString(buffer, 0, client.GetStream().Read(buffer, 0, buffer.Length));
            client.GetStream().Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\n{}"));
            return text;
        });
        var url = "http://127.0.0.1:" + ((IPEndPoint)other.LocalEndpoint).Port + "/x";
        Phone.Has(Call("native:anrequest/" + JsonConvert.SerializeObject(new { Url = url, Method = "GET", Data = "", OnSuccess = "ok", OnError = "bad" })), "[script] ionicView javascript:ok(");
        // Waiting at most 5 seconds keeps the test from hanging if the request never reaches this
        // listener.
        Assert.True(head.Wait(5000));
        other.Stop();
        Assert.StartsWith("GET /x", head.Result);
        // The request sent to a host other than the data server must not carry an Authorization
        // header.
        Assert.DoesNotContain("Authorization", head.Result);
    }

    [Fact]
    public void TelmeZaRunsQueriesAndStatementsAndSaysWhatItDoesNotSupport()
    {
        Phone.Open("com.sybebex.app://open?Id=1");
        // Wraps a SQL call on the Tenant table as a telmeza command whose answer goes to the
        // "rows" callback.
        string Sql(string type, string query, object[] args = null) =>
            "native:telmeza/" + JsonConvert.SerializeObject(new { Table = "Tenant", Type = type, Query = query, Args = args, Callback = "rows" });

        Phone.Has(Tap(Sql("EXEC_NON_QUERY", "UPDATE Tenant SET Description = ? WHERE Id = ?", new object[] { "Fish", 1 })), "[script] ionicView javascript:rows(\"");
        // Query rows come back as a JSON array in which every value is a string, so Id arrives as
        // "1".
        Phone.Has(Tap(Sql("EXEC_QUERY", "SELECT DISTINCT Id, Description FROM Tenant WHERE Id = 1")), "[script] ionicView javascript:rows(\"[{\\\"Id\\\":\\\"1\\\",\\\"Description\\\":\\\"Fish\\\"}]\")");
        // Through the bridge EXEC_SCALAR is refused with a message, yet TryExec called directly
        // below runs it and gives the count as the JSON string "1".
        Phone.Has(Tap(Sql("EXEC_SCALAR", "SELECT 1")), "[script] ionicView javascript:rows(\"TelmeZaUnitOfWork: Method was not supported by the worker.\")");
        // A body that is not JSON is caught and logged as an error instead of reaching the page.
        Phone.Has(Tap("native:telmeza/}"), "[log] E/ANBridge: Unexpected: JsonReaderException in TelmeZaCaller");
        new TelmeZaUnitOfWork().Tenant.TryExec("EXEC_SCALAR", "SELECT COUNT(*) FROM Tenant WHERE Id = ?", new object[] { 1 }, out var count);
        Assert.Equal("\"1\"", count);
    }

    [Fact]
    public void SharpCommandsAnswerThePageAndKeepTheirValues()
    {
        Phone.Dashboard();
        Phone.Prefs.Edit().PutInt("Push Log Count", 3).Commit();
        // pushcount reports the "Push Log Count" preference; pushupdate sets the badge and that
        // preference to 0.
        Phone.Has(Phone.Sharp("pushcount", "", "pc"), "[script] ionicView javascript:pc(\"3\")");
        Phone.Has(Phone.Sharp("pushupdate"), "[badge] 0");
        Assert.Equal(0, Phone.Prefs.GetInt("Push Log Count", -1));
        Phone.Has(Phone.Sharp("checkpushaccess", "", "pa"), "[script] ionicView javascript:pa(\"1\")");
        // The about answer joins version, device model, OS, API level and country with "|".
        Phone.Has(Phone.Sharp("about", "", "ab"), "[script] ionicView javascript:ab(\"1.0|Stand-in Device|Android|33|US\")");
        Phone.Has(Phone.Sharp("language", "", "lang"), "[script] ionicView javascript:lang(\"en,en-US\")");
        Phone.Has(Phone.Sharp("getionicurl", "", "u"), "[script] ionicView javascript:u(\"file://" + Phone.Live + "/index.html#/MasterDashboard\")");
        // With no current tenant, currenttenant answers an empty string.
        Phone.Has(Phone.Sharp("currenttenant", "", "ct"), "[script] ionicView javascript:ct(\"\")");
        Phone.Has(Phone.Sharp("settings"), "[intent] android.settings.APPLICATION_DETAILS_SETTINGS package:com.sybebex.app");
        Phone.Has(Phone.Sharp("clearallcookies"), "[cookies] removed");

        // persistadd takes "key|value"; the assert below shows the key is stored with an "an-"
        // prefix, and persistremove deletes it.
        Phone.Sharp("persistadd", "color|blue");
        Phone.Has(Phone.Sharp("persistget", "color", "pg"), "[script] ionicView javascript:pg(\"blue\")");
        Phone.Sharp("persistremove", "color");
        Assert.False(Phone.Prefs.HasKey("an-color"));
        Phone.Prefs.Edit().PutInt("skipNative", 2).Commit();
        Phone.Sharp("clearnativeskip");
        Assert.False(Phone.Prefs.HasKey("skipNative"));
    }

    [Fact]
    public void TrackingCommandsReachAnalyticsAndTheServer()
    {
        Phone.Dashboard();
        string[] events = null;
        var server = Phone.ServerLines(() =>
        {
            // The events of the five commands are concatenated so all of them can be checked
            // together after the server capture ends.
            events = Phone.Sharp("trackclick", "Menu");
            events = events.Concat(Phone.Sharp("trackurl", "/orders")).Concat(Phone.Sharp("trackscreen", "Orders"))
                .Concat(Phone.Sharp("trackcustom", "plan:gold")).Concat(Phone.Sharp("trackcustom2", "a:1;b:2")).ToArray();
        });
        Phone.Hit(events, "YOUR_AN_TRACKING_ID", "t=event ec=IONIC-Click ea=Menu");
        Assert.Contains(events, e => e.StartsWith("[analytics] YOUR_AN_TRACKING_ID") && e.Contains(" dp=/orders "));
        // trackcustom turns "name:value" into one event parameter; trackcustom2 splits on ";" to
        // give several.
        Phone.Has(events, "[firebase] event ionic_custom plan=gold");
        Phone.Has(events, "[firebase] event ionic_custom2 a=1 b=2");
        Assert.Contains(server, l => l.Contains("label=event_click {\"EventCategory\":\"Menu\""));
        // Both trackurl and trackscreen post a screenviews entry, hence two.
        Assert.Equal(2, server.Count(l => l.Contains("label=screenviews")));
    }

    [Fact]
    public void TenantCommandsFlipFavoriteAndRegister()
    {
        Phone.Dashboard();
        // The favorites preference and the Tenant table are cleared first, so the flips below must
        // fetch both tenants and build the list from nothing.
        Phone.Forget("Favorite Tenants");
        Phone.Sql("DELETE FROM Tenant");
        var events = Phone.Watch();
        Phone.Sharp("bsideflip", "1", "flip");
        Phone.Until(events, "[recreate] MainActivity");
        events = Phone.Watch();
        Phone.Sharp("bsideflip", "2", "flip");
        Phone.Until(events, "[recreate] MainActivity");
        Assert.Equal(2, Phone.Prefs.GetInt("current tenant", 0));
        // Each flip appends the tenant id with a trailing comma and makes it current; every flip
        // recreates MainActivity, so the watch is renewed before each one.
        Assert.Equal("1,2,", Phone.Prefs.GetString("Favorite Tenants", null));

        var favorites = Phone.Sharp("favoriteapps", "", "favs").Single(e => e.StartsWith("[script] ionicView javascript:favs("));
        Assert.Contains("Harbour Street Market", favorites);
        Assert.Contains("Hilltop", favorites);
        Phone.Has(Phone.Sharp("currenttenant", "", "ct"), "[script] ionicView javascript:ct(\"{\\\"id\\\":2,");
        Phone.Has(Phone.Sharp("deletefavorite", "1", "del"), "[script] ionicView javascript:del(\"SUCCESS!!!!\")");
        Assert.Equal("2,", Phone.Prefs.GetString("Favorite Tenants", null));
        // Deleting 12 from "12,112," leaves "112,", so whole entries are matched and not
        // substrings; deleting from an empty list still reports success.
        Phone.Prefs.Edit().PutString("Favorite Tenants", "12,112,").Commit();
        Phone.Sharp("deletefavorite", "12", "del");
        Assert.Equal("112,", Phone.Prefs.GetString("Favorite Tenants", null));
        Phone.Forget("Favorite Tenants");
        Phone.Has(Phone.Sharp("deletefavorite", "12", "del"), "[script] ionicView javascript:del(\"SUCCESS!!!!\")");

        events = Phone.Watch();
        // Tenant 99 cannot be fetched, so the flip shows the dialog and calls back with "Fail".
        Phone.Sharp("bsideflip", "99", "flip");
        Phone.Has(Phone.Until(events, "[script] ionicView javascript:flip(\"Fail\")"), "[dialog] This Store does not serve your area: Please choose another Store [OK]");

        // Registration takes comma-separated tags; the tenant_2 tag also stores 2 as the Ionic
        // tenant id.
        Phone.Has(Phone.Sharp("azureregistration", "tenant_2,news"), "[hub] sybebex-hub fcm-");
        Assert.Equal(2, Phone.Prefs.GetInt("Ionic Tenant ID", 0));
        Assert.Equal(new[] { "news", "tenant_2" }, Phone.Prefs.GetStringSet("tags", null).OrderBy(t => t));

        events = Phone.Watch();
        Phone.Sharp("asideflip");
        // asideflip drops the current tenant and reloads the dashboard, yet tracking still reports
        // tenant 2; the Ionic tenant id is removed at the end so it does not reach later tests.
        Phone.Has(Phone.Until(events, "[recreate] MainActivity"), "[load] ionicView file://" + Phone.Live + "/index.html#/MasterDashboard");
        Assert.False(Phone.Prefs.HasKey("current tenant"));
        Assert.Contains(Phone.ServerLines(() => Phone.Sharp("trackscreen", "Orders")), l => l.StartsWith("[tracking] app=7 tenant=2 label=screenviews"));
        Phone.Forget("Ionic Tenant ID");
    }

    [Fact]
    public void ContentShareSharesTextOrTheInstalledComponent()
    {
        Phone.Dashboard();
        // Installed apps are listed as "package/activity"; a share whose Component is "chat" finds
        // this one and is sent to it directly with component and package set.
        Phone.Device.InstalledApps.Add("com.chat.app/com.chat.app.ShareActivity");
        string Share(string component) => JsonConvert.SerializeObject(new { Type = "text/plain", Text = "Look", Component = component });

        // Text that is not JSON is shared as plain text through the chooser, and so is a component
        // that is not installed.
        Phone.Has(Phone.Sharp("contentshare", "Hello there"), "[intent] android.intent.action.CHOOSER android.intent.extra.INTENT={android.intent.action.SEND type=text/plain android.intent.extra.TEXT=Hello there}");
        Phone.Has(Phone.Sharp("contentshare", Share("chat")), "[intent] android.intent.action.SEND type=text/plain component=com.chat.app/com.chat.app.ShareActivity package=com.chat.app android.intent.extra.TEXT=Look");
        Phone.Has(Phone.Sharp("contentshare", Share("mail")), "[intent] android.intent.action.CHOOSER android.intent.extra.INTENT={android.intent.action.SEND type=text/plain android.intent.extra.TEXT=Look}");
        var installed = JsonConvert.SerializeObject(new object[] { new { Type = "text/plain", Component = "Chat", ComponentActivity = "" }, new { Type = "text/plain", Component = "mail" } });
        // Each checked component comes back with an Exists flag; "Chat" is found among the
        // installed apps, and a missing ComponentActivity comes back as null.
        Phone.Has(Phone.Sharp("componentinstalled", installed, "ci"), "[script] ionicView javascript:ci(\"[{\\\"Component\\\":\\\"Chat\\\",\\\"ComponentActivity\\\":\\\"\\\",\\\"Exists\\\":true},{\\\"Component\\\":\\\"mail\\\",\\\"ComponentActivity\\\":null,\\\"Exists\\\":false}]\")");
    }

    [Fact]
    public void SignInRunsInASubViewAndHandsItsCodeToTheDashboard()
    {
        Phone.Dashboard();
        var auth = JsonConvert.SerializeObject(new { url = "https://signin.example/login" });
        var events = Phone.Sharp("authexternal", auth);
        // Sign-in loads in a separate WebView and hides the dashboard view; a second authexternal
        // while one runs loads nothing.
        Phone.Has(events, "[load] WebView https://signin.example/login");
        Phone.Has(events, "[view] ionicView Invisible");
        Assert.DoesNotContain(Phone.Sharp("authexternal", auth), e => e.StartsWith("[load]"));

        // While sign-in runs, an ordinary web link tapped in the dashboard view opens no screen.
        Assert.DoesNotContain(Phone.Do(() => Phone.Device.Tap("https://web.example.com/", "ionicView")), e => e.StartsWith("[activity]"));
        // A callback URL with code= stores the code in the sign-in view's sessionStorage and in
        // the "authCode" preference; gotoionic then hands it to the dashboard and clears
        // "authprocess".
        Phone.Has(Tap("https://signin.example/callback?code=abc123"), "[script] WebView sessionStorage.setItem('code',\"abc123\")");
        Assert.Equal("abc123", Phone.Prefs.GetString("authCode", null));

        events = Phone.Sharp("gotoionic", "abc123");
        Phone.Has(events, "[script] ionicView sessionStorage.setItem('code', \"abc123\")");
        Assert.False(Phone.Prefs.HasKey("authprocess"));

        Phone.Has(Tap("native:externalauth/" + JsonConvert.SerializeObject(new { url = "https://signin.example/again" })), "[load] WebView https://signin.example/again");
    }

    [Fact]
    public void PassthruSwallowsTheNextNavigationOnceAndRoadblockClearsIt()
    {
        Phone.Dashboard();
        // passthru swallows only the next navigation: tel:1 makes no intent, while tel:2 dials.
        Tap("native:passthru");
        Assert.DoesNotContain(Tap("tel:1"), e => e.StartsWith("[intent]"));
        Phone.Has(Tap("tel:2"), "[intent] android.intent.action.VIEW tel:2");

        Tap("native:passthru");
        // roadblock clears a passthru that is still waiting, so tel:3 dials.
        Tap("native:roadblock");
        Phone.Has(Tap("tel:3"), "[intent] android.intent.action.VIEW tel:3");
    }

    [Fact]
    public void WebLinksOpenASideOrWithATenantBSideAndAnalyticsStays()
    {
        Phone.Dashboard();
        // Without a tenant a web link opens in ASideWeb, while the analytics host keeps loading in
        // the dashboard view; with tenant 1 the same link opens BSideWeb.
        Phone.Has(Tap("https://web.example.com/"), "[activity] ASideWeb url=https://web.example.com/");
        Phone.Device.Back();
        Phone.Has(Tap("https://www.googleanalytics.com/collect"), "[load] ionicView https://www.googleanalytics.com/collect");

        Phone.Open("com.sybebex.app://open?Id=1");
        Phone.Has(Tap("https://web.example.com/"), "[activity] BSideWeb url=https://web.example.com/");
    }

    [Fact]
    public void CallbacksMustBeJavaScriptNamesAndValuesArriveAsStringLiterals()
    {
        Phone.Dashboard();
        // A callback with parentheses or ";" is not a JavaScript name, so no script runs; a dotted
        // name containing "$" is accepted.
        Assert.DoesNotContain(Phone.Sharp("persistget", "x", "alert(1);f"), e => e.StartsWith("[script]"));
        Phone.Sharp("persistadd", "q|say \"hi\"</script>");
        // The value arrives as a JSON string literal, with its quotes escaped and "</script>" kept
        // as text.
        Phone.Has(Phone.Sharp("persistget", "q", "app.$cb_1"), "[script] ionicView javascript:app.$cb_1(\"say \\\"hi\\\"</script>\")");
    }

    [Fact]
    public void MainActivityFlipsExitsOnTheSecondBackAndShowsTheNetworkLabel()
    {
        Phone.Dashboard();
        var events = Phone.Watch();
        Phone.Device.Tap("native:pushlog");
        // Exact order: fade out, blank the dashboard, fade in, then recreate; the filter keeps
        // only those lines.
        Assert.Equal(new[] { "[animation] root fadeOut", "[load] ionicView about:blank", "[animation] root fadeIn", "[recreate] MainActivity" },
            Phone.Until(events, "[recreate] MainActivity").Where(e => e.StartsWith("[animation]") || e.StartsWith("[load] ionicView about") || e.StartsWith("[recreate]")));

        // The first Back only shows a toast; a second one exits with code 0.
        Phone.Has(Phone.Do(Phone.Device.Back), "[toast] Press back again to exit");
        Phone.Has(Phone.Do(Phone.Device.Back), "[exit] 0");

        // Opening offline shows the no-internet label; back online, showhidenetwork hides it.
        Phone.Has(Phone.Open(online: false), "[view] NoInternetLbl Visible");
        Phone.Device.Online = true;
        Phone.Has(Phone.Sharp("showhidenetwork"), "[view] NoInternetLbl Gone");

        // With EnableTenantIonic false in the served app info, pushlog opens BSideWeb with
        // NoIonic=True and the zoom transition instead of recreating the dashboard.
        var info = File.ReadAllText(Phone.ServerFile("apps/7/appinfo.json")).Replace("\"EnableTenantIonic\": true", "\"EnableTenantIonic\": false");
        using (Phone.ServerData("apps/7/appinfo.json", info))
        {
            Phone.Dashboard();
            events = Phone.Watch();
            Phone.Device.Tap("native:pushlog");
            Phone.Has(Phone.Until(events, "[load] ContentWebView"), "[activity] BSideWeb NoIonic=True");
            Phone.Has(events(), "[transition] zoom_in_img zoom_out_img");
        }
        // The app info is fetched again after the using block, so the saved copy is no longer the
        // one with the edited flag.
        AppC.core.UpdateAppInfo();
    }

    [Fact]
    public void APushOpenedAtLaunchReachesTheDashboardView()
    {
        Phone.Dashboard();
        var pushed = Phone.Watch();
        // A push with a message and a url; the notification must exist before it can be tapped.
        Phone.Device.Push(new System.Collections.Generic.Dictionary<string, string> { ["message"] = "Sale today", ["url"] = "#/Sale" });
        Phone.Until(pushed, "[notification]");
        var events = Phone.Do(Phone.Device.TapNotification);
        Phone.Has(events, "[activity] MainActivity showPush=1");
        // The pushed data reaches sessionStorage with id 0, a null title and showMessage false,
        // and only then is the modal shown.
        Phone.Has(events, "[script] ionicView sessionStorage.setItem('pushData', '{\"id\":0,\"title\":null,\"message\":\"Sale today\",\"url\":\"#/Sale\",\"showMessage\":false}')");
        Phone.Has(events, "[script] ionicView window.pushModal.show(");
    }
}
