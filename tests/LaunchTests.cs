/*
 * Checks a first launch with no network. Live is deleted first, so the app must copy its packaged
 * bundle into it. The splash activity then finishes and the main activity loads the local
 * corporate dashboard.
 */
using System.IO;
using Xunit;

public class LaunchTests
{
    [Fact]
    public void OfflineFirstLaunchCopiesTheBundleToLiveAndOpensTheDashboard()
    {
        Phone.Forget("current tenant");
        if (Directory.Exists(Phone.Live))
            Directory.Delete(Phone.Live, true);

        var events = Phone.Open(online: false);

        Phone.Has(events, "[activity] CoreActivity");
        Phone.Has(events, "[image] imgIcon splash");
        Phone.Has(events, "[finish] CoreActivity");
        Phone.Has(events, "[activity] MainActivity");
        Phone.Has(events, "[load] ionicView file://" + Phone.Live + "/index.html#/MasterDashboard");
        Assert.True(File.Exists(Path.Combine(Phone.Live, "index.html")));
        Assert.True(File.Exists(Path.Combine(Phone.Live, "version.txt")));
    }
}
