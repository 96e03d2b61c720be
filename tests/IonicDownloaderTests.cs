/*
 * Tests the bundle downloader by building, per call, a fresh live folder with a version list and
 * files, refilling the local server's release folder, and running one update to completion. Item
 * and Versions compose the XML version list that both sides use. Update writes both sides and
 * points the downloader at the live folder, a temp folder, the local version file and the server's
 * version URL. Local files hold "old <path>" and server files "new <path>", so a file's text shows
 * which side it came from.
 */
using System;
using System.IO;
using System.Linq;
using GaldaLin.TouchApp.Viewer.Ionic;
using Xunit;

/// <summary>IonicDownloader.DoUpdate against release folders on the server replacement.</summary>
public class IonicDownloaderTests
{
    /// <summary>
    /// Builds one version-list entry whose Url is the release path plus the file name: path "/js/"
    /// and name "a.js" give rel/js/a.js, the file Update writes on the server.
    /// </summary>
    static string Item(string name, string path, string version) =>
        $"<Items><FileName>{name}</FileName><LocalPath>{path}</LocalPath><Url>{Phone.Url("rel" + path + name)}</Url><Version>{version}</Version></Items>";

    static string Versions(params string[] items) => "<ArrayOfItems>" + string.Concat(items) + "</ArrayOfItems>";

    /// <summary>Runs an update of a live folder holding the local files against the server's release.</summary>
    static DirectoryInfo Update(string localVersions, string[] localFiles, string serverVersions, string[] serverFiles)
    {
        // A GUID-named folder per call keeps calls apart, since one test runs Update twice.
        var dir = Path.Combine(Phone.Root, "dl-" + Guid.NewGuid().ToString("N"));
        var live = new DirectoryInfo(Path.Combine(dir, "live"));
        // Null local versions leave live uncreated, which is the first-install case.
        if (localVersions != null)
        {
            live.Create();
            File.WriteAllText(Path.Combine(live.FullName, "version.txt"), localVersions);
            foreach (var f in localFiles)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(live.FullName, f)));
                File.WriteAllText(Path.Combine(live.FullName, f), "old " + f);
            }
        }
        // The release folder is shared by every call, so files left by an earlier call are deleted
        // before this call's files are written.
        Directory.CreateDirectory(Phone.ServerFile("rel"));
        foreach (var f in Directory.GetFiles(Phone.ServerFile("rel"), "*", SearchOption.AllDirectories))
            File.Delete(f);
        File.WriteAllText(Phone.ServerFile("rel/version.txt"), serverVersions);
        foreach (var f in serverFiles)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Phone.ServerFile("rel/" + f)));
            File.WriteAllText(Phone.ServerFile("rel/" + f), "new " + f);
        }
        var downloader = new IonicDownloader(live, new DirectoryInfo(Path.Combine(dir, "temp")), new FileInfo(Path.Combine(live.FullName, "version.txt")), Phone.Url("rel/version.txt"));
        // Blocks on the update task so that the folder is read only after the update has ended.
        downloader.DoUpdate(null).Wait();
        return live;
    }

    static string Read(DirectoryInfo live, string file) => File.ReadAllText(Path.Combine(live.FullName, file));

    [Fact]
    public void WithNoLocalVersionEveryFileIsDownloaded()
    {
        var _ = Phone.Device;
        var live = Update(null, new string[0], Versions(Item("index.html", "/", "1.0.0"), Item("a.js", "/js/", "1.0.0")), new[] { "index.html", "js/a.js" });
        Assert.Equal("new index.html", Read(live, "index.html"));
        Assert.Equal("new js/a.js", Read(live, "js/a.js"));
    }

    [Fact]
    public void OnlyHigherVersionsAndNewFilesAreDownloaded()
    {
        var _ = Phone.Device;
        var live = Update(Versions(Item("index.html", "/", "1.0.0"), Item("a.js", "/js/", "2.0.0")), new[] { "index.html", "js/a.js" },
            Versions(Item("index.html", "/", "1.0.1"), Item("a.js", "/js/", "2.0.0"), Item("b.js", "/js/", "1.0.0")), new[] { "index.html", "js/a.js", "js/b.js" });
        Assert.Equal("new index.html", Read(live, "index.html"));
        Assert.Equal("old js/a.js", Read(live, "js/a.js"));
        Assert.Equal("new js/b.js", Read(live, "js/b.js"));
        // The local version file is replaced by the server's list, so the bumped version of
        // index.html appears in it.
        Assert.Contains("1.0.1", Read(live, "version.txt"));
    }

    [Fact]
    public void AFileTheServerNoLongerListsIsRemovedAndTheRestUpdated()
    {
        var _ = Phone.Device;
        var live = Update(Versions(Item("index.html", "/", "1.0.0"), Item("old.js", "/js/", "1.0.0")), new[] { "index.html", "js/old.js" },
            Versions(Item("index.html", "/", "1.1.0")), new[] { "index.html" });
        Assert.Equal("new index.html", Read(live, "index.html"));
        Assert.False(File.Exists(Path.Combine(live.FullName, "js/old.js")));
    }

    [Fact]
    public void ANewBuildReplacesLiveWhole()
    {
        var _ = Phone.Device;
        var live = Update(Versions(Item("old.html", "/", "1.0.0")), new[] { "old.html" }, Versions(Item("index.html", "/v2/", "1.0.0")), new[] { "v2/index.html" });
        Assert.Equal("new v2/index.html", Read(live, "v2/index.html"));
        Assert.False(File.Exists(Path.Combine(live.FullName, "old.html")));

        // This server lists v3/index.html but has no such file, so the download fails and the old
        // live folder must stay as it was.
        var failed = Update(Versions(Item("old.html", "/", "1.0.0")), new[] { "old.html" }, Versions(Item("index.html", "/v3/", "1.0.0")), new string[0]);
        Assert.Equal("old old.html", Read(failed, "old.html"));
    }
}
