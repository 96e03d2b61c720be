/*
 * Checks the app's API layer against the local data server: fetching a tenant, the app info and a
 * push log, the null result for each kind of failed tenant fetch, refreshing the stored current
 * tenant, where app info is read from, and how footer URLs are resolved. The tests share the
 * device, the server's data and the saved app-info file, and the app-info test puts that file back
 * in a finally block.
 */
using System.IO;
using AlriRo.API;
using AlriRo.AppInfo;
using AlriRo.TelmeZa;
using Sybebex;
using Xunit;

public class ApiTests
{
    [Fact]
    public void FetchTenantAsyncGivesTheTenantWithItsFooterResolvedAgainstTheApi()
    {
        // Only the getter's effect is wanted here; the value is discarded.
        var _ = Phone.Device;
        var tenant = ANAPI.FetchTenantAsync(7, 1).Result;
        Assert.Equal("Harbour Street Market", tenant.Name);
        Assert.Equal(Phone.Url("footer/index.html"), tenant.FooterUrl);
    }

    [Fact]
    public void FetchTenantAsyncGivesNullForMissingGoneFailingDisabledAndNoTenant()
    {
        var _ = Phone.Device;
        using (Phone.ServerData("apps/7/tenants/4.json", "{\"Id\": 4, \"Removed\": true}"))
        using (Phone.ServerData("apps/7/tenants/5.json", "{ not json"))
        {
            // Traced through the data server: tenant 99 has no file, so it answers 404; the record
            // marked Removed answers 410; the broken JSON makes the tenant parse throw, so Handle
            // answers 500. Tenant 3 and tenant -1 must come back null as well.
            Assert.Null(ANAPI.FetchTenantAsync(7, 99).Result);
            Assert.Null(ANAPI.FetchTenantAsync(7, 4).Result);
            Assert.Null(ANAPI.FetchTenantAsync(7, 5).Result);
            Assert.Null(ANAPI.FetchTenantAsync(7, 3).Result);
            Assert.Null(ANAPI.FetchTenantAsync(7, -1).Result);
        }
    }

    [Fact]
    public void FetchAppInfoAsyncAndFetchPushLogAsyncReadTheServer()
    {
        var _ = Phone.Device;
        Assert.Equal("sybebex-hub", ANAPI.FetchAppInfoAsync().Result.AzureHubPath);
        var log = ANAPI.FetchPushLogAsync(7, 1).Result;
        Assert.Equal("Opening hours", log.Title);
        Assert.Equal("tenant_1", log.Sources);
        // Push log 2 is expected to be absent, so the fetch gives null rather than throwing.
        Assert.Null(ANAPI.FetchPushLogAsync(7, 2).Result);
    }

    [Fact]
    public void UpdateCurrentTenantRefreshesTheStoredRow()
    {
        Phone.Open("com.sybebex.app://open?Id=1");
        var work = new TelmeZaUnitOfWork();
        var row = work.Tenant.Get(t => t.Id == 1);
        // The stored row is renamed first, so the name check below can only pass if
        // UpdateCurrentTenant rewrote the row from the server.
        row.Name = "Stale";
        work.Tenant.InsertOrReplace(row);

        AppC.tenUtil.UpdateCurrentTenant().Wait();

        Assert.Equal("Harbour Street Market", AppC.tenUtil.CurrentTenant.Name);
        Assert.True(AppC.tenUtil.CurrentTenant.Notify);
    }

    [Fact]
    public void AppInfoComesFromTheSavedCopyElseTheBundle()
    {
        Phone.Open();
        var saved = Path.Combine(AppC.core.DataPath, "appinfo.xml");
        // Text replace puts "IsActive": true in front of the "Name" key of the served app info, so
        // it relies on that key being in the file.
        var info = File.ReadAllText(Phone.ServerFile("apps/7/appinfo.json")).Replace("\"Name\"", "\"IsActive\": true, \"Name\"");
        using (Phone.ServerData("apps/7/appinfo.json", info))
            AppC.core.UpdateAppInfo();
        // A new DroidCore is built for each read so the value comes from disk and not from an
        // object already loaded.
        Assert.True(new DroidCore().CurrentAppInfo.IsActive);
        Assert.Equal("Store", new DroidCore().CurrentAppInfo.TenantHeaderAppAlias);
        var copy = File.ReadAllText(saved);
        File.Delete(saved);
        try
        {
            // With the saved copy deleted, the alias is null while AppId is still 7, so the
            // bundled app info is used; a truncated XML file still gives 7, so a file that fails
            // to parse falls back the same way.
            Assert.Null(new DroidCore().CurrentAppInfo.TenantHeaderAppAlias);
            Assert.Equal(7, new DroidCore().CurrentAppInfo.AppId);
            File.WriteAllText(saved, "<AppInfo version=");
            Assert.Equal(7, new DroidCore().CurrentAppInfo.AppId);
        }
        finally
        {
            File.WriteAllText(saved, copy);
        }
    }

    [Fact]
    public void GetFixedFooterUrlResolvesRelativeUrlsAndKeepsAbsoluteOnes()
    {
        var _ = Phone.Device;
        Assert.Equal(Phone.Url("a/footer.html"), AppC.core.GetFixedFooterUrl("a/footer.html"));
        Assert.Equal("https://x.example.com/f.html", AppC.core.GetFixedFooterUrl("https://x.example.com/f.html"));
        // Whitespace alone counts as no footer and gives null.
        Assert.Null(AppC.core.GetFixedFooterUrl(" "));
    }
}
