/*
 * Drives full online launches of the app through the test device, deep links and the local server,
 * then checks preferences, the tenant table, saved files and the server's log lines. NoTenant
 * clears the current tenant and the custom URL first, because the app and its preferences last for
 * the whole process and would otherwise carry one test's tenant into the next launch. Server data
 * is swapped only inside using scopes, so each change is undone when its scope ends. Some tests
 * also reload app info or delete rows they added, so later tests find shared state as before.
 */
using System.IO;
using System.Linq;
using AlriRo.AppInfo;
using AlriRo.TelmeZa;
using Xunit;

public class LaunchOnlineTests
{
    /// <summary>
    /// The app info copy kept in the app's data folder, which the first test deletes and expects to
    /// be rewritten.
    /// </summary>
    static string SavedAppInfo => Path.Combine(AppC.core.DataPath, "appinfo.xml");

    static void NoTenant()
    {
        Phone.Forget("current tenant");
        Phone.Forget("Custom Url");
    }

    [Fact]
    public void AppInfoIsFetchedAndSavedAndAFailedFetchKeepsTheCopy()
    {
        NoTenant();
        File.Delete(SavedAppInfo);
        Phone.Open();
        // The first launch fetches app info from the server and saves it as XML.
        Assert.Contains("<AzureHubPath>sybebex-hub</AzureHubPath>", File.ReadAllText(SavedAppInfo));

        // With the server's appinfo.json removed, the launch falls back on the saved copy, which
        // stays unchanged and is still loaded.
        using (Phone.ServerData("apps/7/appinfo.json", null))
            Phone.Open();
        Assert.Contains("<AzureHubPath>sybebex-hub</AzureHubPath>", File.ReadAllText(SavedAppInfo));
        Assert.Equal("sybebex-hub", AppC.core.CurrentAppInfo.AzureHubPath);
    }

    [Fact]
    public void FirstLoadIsTrackedOnceAndEveryLaunchPostsASession()
    {
        NoTenant();
        Phone.Forget("First Load");
        // ServerLines collects what the server prints during each launch, so the hits of the two
        // runs can be told apart.
        var first = Phone.ServerLines(() => Phone.Open());
        var second = Phone.ServerLines(() => Phone.Open());

        // With First Load forgotten, the first launch sends the download hit with tenant 0. Every
        // launch sends exactly one sessions hit.
        Assert.Single(first, l => l.StartsWith("[tracking] app=7 tenant=0 label=App Downloaded"));
        Assert.Single(first, l => l.StartsWith("[tracking] app=7 tenant=0 label=sessions"));
        Assert.DoesNotContain(second, l => l.Contains("label=App Downloaded"));
        Assert.Single(second, l => l.Contains("label=sessions"));
        Assert.True(Phone.Prefs.GetBool("First Load", false));
    }

    [Fact]
    public void ADeepLinkedTenantBecomesCurrentAndOpensTheTenantDashboard()
    {
        NoTenant();
        Phone.Forget("Favorite Tenants");
        string[] events = null;
        // The link's Id query selects tenant 1. events captures the device's output and server
        // captures the request log.
        var server = Phone.ServerLines(() => events = Phone.Open("com.sybebex.app://open?Id=1"));

        Phone.Has(events, "[hub] sybebex-hub fcm-");
        // Push registration gains a tag for the linked tenant.
        Assert.Contains(events, e => e.StartsWith("[hub]") && e.EndsWith("tenant_1"));
        Phone.Has(events, "[load] ionicView file://" + Phone.Live + "/index.html#/TenantDashboard");
        Assert.Contains(server, l => l.StartsWith("[tracking] app=7 tenant=1 label=Tenant Downloaded"));
        Assert.Equal(1, Phone.Prefs.GetInt("current tenant", 0));
        // Favorites are stored as ids, each followed by a comma.
        Assert.Equal("1,", Phone.Prefs.GetString("Favorite Tenants", null));
        var tenant = new TelmeZaUnitOfWork().Tenant.Get(t => t.Id == 1);
        Assert.True(tenant.Notify);
        Assert.Equal("Harbour Street Market", tenant.Name);
    }

    [Fact]
    public void WithoutTenantIonicADeepLinkOpensBSideWebOnTheTenantsUrl()
    {
        NoTenant();
        // With EnableTenantIonic off in the served app info, a tenant link opens the web activity
        // on the tenant's own URL instead of the tenant dashboard.
        var info = File.ReadAllText(Phone.ServerFile("apps/7/appinfo.json")).Replace("\"EnableTenantIonic\": true", "\"EnableTenantIonic\": false");
        using (Phone.ServerData("apps/7/appinfo.json", info))
        {
            var events = Phone.Open("com.sybebex.app://open?Id=1");
            Phone.Has(events, "[activity] BSideWeb");
            Phone.Has(events, "[load] ContentWebView https://harbour.example.com/");
        }
        // Reloads app info after the scope has restored the served file, so later tests see the
        // flag turned on again.
        AppC.core.UpdateAppInfo();
    }

    [Fact]
    public void ALaunchStoresTheTenantAsTheServerHasItNowInItsOneRow()
    {
        NoTenant();
        Phone.Open("com.sybebex.app://open?Id=1");
        // Changes the tenant's URL on the server. The next launch, which has no link, must refresh
        // the saved current tenant from the server.
        var changed = File.ReadAllText(Phone.ServerFile("apps/7/tenants/1.json")).Replace("harbour.example.com", "harbour.example.net");
        using (Phone.ServerData("apps/7/tenants/1.json", changed))
            Phone.Open();

        Assert.Equal("https://harbour.example.net/", AppC.tenUtil.CurrentTenant.Url);
        // The refresh must update the existing row rather than add a second one.
        Assert.Single(new TelmeZaUnitOfWork().Tenant.Find(t => t.Id == 1));
        Assert.True(AppC.tenUtil.CurrentTenant.Notify);
    }

    [Fact]
    public void FavoritesAddWholeTenantIds()
    {
        NoTenant();
        Phone.Forget("Favorite Tenants");
        Phone.Open("com.sybebex.app://open?Id=15");
        Phone.Open("com.sybebex.app://open?Id=5");
        // Id 5 must still be added although "5" occurs inside "15,", so ids are compared whole and
        // not as text.
        Assert.Equal("15,5,", Phone.Prefs.GetString("Favorite Tenants", null));
    }

    [Fact]
    public void AnUnknownTenantEndsInTheCorporateView()
    {
        NoTenant();
        // For an id the server does not know, the app stays on the corporate dashboard with no
        // current tenant.
        var events = Phone.Open("com.sybebex.app://open?Id=99");
        Phone.Has(events, "[load] ionicView file://" + Phone.Live + "/index.html#/MasterDashboard");
        Assert.Null(AppC.tenUtil.CurrentTenant);
    }

    [Fact]
    public void ALaterLaunchKeepsTheTenantOrDropsItWhenTheServerNoLongerHasIt()
    {
        NoTenant();
        Phone.Open("com.sybebex.app://open?Id=2");

        Phone.Has(Phone.Open(), "[load] ionicView file://" + Phone.Live + "/index.html#/TenantDashboard");
        Assert.Equal(2, Phone.Prefs.GetInt("current tenant", 0));

        // A second row for the tenant, as a launch of an earlier version stored it.
        Phone.Sql("INSERT INTO Tenant (Id, Notify) VALUES (2, 1)");
        // With tenant 2 gone from the server, the launch drops the current tenant and clears
        // Notify on every row with that id, the extra row included.
        using (Phone.ServerData("apps/7/tenants/2.json", null))
            Phone.Has(Phone.Open(), "[load] ionicView file://" + Phone.Live + "/index.html#/MasterDashboard");
        Assert.False(Phone.Prefs.HasKey("current tenant"));
        Assert.DoesNotContain(new TelmeZaUnitOfWork().Tenant.Find(t => t.Id == 2), t => t.Notify);
        // Removes the extra row, which is the only one without a name, so later tests find a
        // single row for tenant 2.
        Phone.Sql("DELETE FROM Tenant WHERE Id = 2 AND Name IS NULL");
    }

    [Fact]
    public void TheTenantsSplashIsDownloadedOnceAndShown()
    {
        NoTenant();
        Phone.Has(Phone.Open(), "[image] imgIcon splash");

        // Clearing the download records and the saved splash makes the next tenant launch fetch
        // the splash again.
        Phone.Sql("DELETE FROM FileManager");
        var splash = Path.Combine(Phone.Home, "1", "TenantSplashImage");
        File.Delete(splash);
        // A splash the server does not have is not recorded as downloaded.
        File.Move(Phone.ServerFile("images/splash-1.png"), Phone.ServerFile("images/splash-1.bak"));
        // The file is moved back in finally, so a failed launch cannot leave the server without
        // it.
        try { Phone.Open("com.sybebex.app://open?Id=1"); }
        finally { File.Move(Phone.ServerFile("images/splash-1.bak"), Phone.ServerFile("images/splash-1.png")); }
        Assert.False(File.Exists(splash));
        string[] events = null;
        // Stops waiting as soon as the progress text shows, while the splash is still on screen,
        // instead of waiting for idle as Open does.
        var first = Phone.ServerLines(() =>
        {
            var watch = Phone.Watch();
            Phone.Device.Launch("com.sybebex.app://open?Id=1");
            events = Phone.Until(watch, "[view] progressText Visible");
        });
        var second = Phone.ServerLines(() => Phone.Open());

        Phone.Has(events, "[image] imgIcon " + splash);
        Assert.True(File.Exists(splash));
        // There is one GET on the first launch and none on the second, because the record of the
        // first download stops a second fetch.
        Assert.Single(first, l => l.Contains("GET /images/splash-1.png"));
        Assert.DoesNotContain(second, l => l.Contains("GET /images/splash-1.png"));
    }

    [Fact]
    public void TheReleaseUrlSetByThePageClearsLiveAndUpdatesTheBundle()
    {
        NoTenant();
        Phone.Open();
        // A stray file in live, which the clearing update must remove.
        File.WriteAllText(Path.Combine(Phone.Live, "stale.html"), "old");

        // The page's bridge command sets the Ionic Clear flag for the next launch.
        Phone.Sharp("changeionicresourceurl", Phone.Url("ionic/version.txt"));
        Assert.True(Phone.Prefs.GetBool("Ionic Clear", false));
        var events = Phone.Open();

        // The served release has two files, and the progress text counts through both.
        Phone.Has(events, "[text] progressText: Updating files (2 of 2)");
        Assert.False(File.Exists(Path.Combine(Phone.Live, "stale.html")));
        Assert.Contains("Dashboard 1.1.0", File.ReadAllText(Path.Combine(Phone.Live, "index.html")));
        Assert.True(File.Exists(Path.Combine(Phone.Live, "js", "app.js")));
        // The flag is removed once the clear-and-update has run.
        Assert.False(Phone.Prefs.HasKey("Ionic Clear"));
    }

    [Fact]
    public void ACustomUrlOpensOverTheDashboardUntilDeleted()
    {
        NoTenant();
        Phone.Open();
        // The custom URL opens at once in the web activity.
        Phone.Has(Phone.Sharp("switchcustomurl", "https://custom.example.com/"), "[activity] ASideWeb url=https://custom.example.com/");

        // A relaunch shows the main activity and then reopens the custom URL on top of it.
        var events = Phone.Open();
        Phone.Has(events, "[activity] MainActivity");
        Phone.Has(events, "[activity] ASideWeb url=https://custom.example.com/");

        // Back closes the web activity first, so the delete command is tapped on the dashboard's
        // web view.
        Phone.Device.Back();
        Phone.Sharp("deletecustomurl");
        Assert.DoesNotContain(Phone.Open(), e => e.StartsWith("[activity] ASideWeb"));
    }

    [Fact]
    public void ATenantTheServerMovedRollsUpWithAnAlert()
    {
        NoTenant();
        Phone.Forget("Favorite Tenants");
        // Tenant 2's server file is first served as tenant 6. It is then served unchanged, still
        // Id 2, under tenant 6's path, which the app reads as tenant 6 having moved to tenant 2.
        var moved = File.ReadAllText(Phone.ServerFile("apps/7/tenants/2.json"));
        using (Phone.ServerData("apps/7/tenants/6.json", moved.Replace("\"Id\": 2", "\"Id\": 6")))
            Phone.Open("com.sybebex.app://open?Id=6");
        string[] events;
        using (Phone.ServerData("apps/7/tenants/6.json", moved))
            events = Phone.Open();

        // The move rolls the main activity up, shows an alert naming the new tenant, makes 2 the
        // current tenant and appends it to the favorites.
        Phone.Has(events, "[activity] MainActivity Roll Up=True");
        Phone.Has(events, "[dialog] You have been moved to Hilltop. [OK]");
        Assert.Equal(2, Phone.Prefs.GetInt("current tenant", 0));
        Assert.Equal("6,2,", Phone.Prefs.GetString("Favorite Tenants", null));
        // The old tenant's row, if one remains, no longer has Notify set.
        Assert.False(new TelmeZaUnitOfWork().Tenant.Get(t => t.Id == 6)?.Notify ?? false);
    }
}
