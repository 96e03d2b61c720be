// Test helper: one stand-in device for the test process, as on a phone (AppC, PersistentLayer and
// ANAPI's client live for the process), with the server replacement on a free loopback port.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Phone
{
    static readonly Lazy<Device> _device = new Lazy<Device>(Create);
    public static ApiServer Server { get; private set; }
    public static Device Device => _device.Value;
    public static string Root { get; private set; }
    public static string Home => Path.Combine(Device.DataFolder, "Documents");
    public static string Live => Path.Combine(Home, "zalvemex", "live");

    static Device Create()
    {
        // The app blocks pool threads (Task.WaitAll, .Result); with a pool this small its HTTP
        // continuations would wait for the pool to grow, a pause that idle detection takes for quiet.
        ThreadPool.SetMinThreads(16, 16);
        Root = Path.Combine(Path.GetTempPath(), "sybebex-tests-" + Guid.NewGuid().ToString("N"));
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        // The app's folder and the server's data, pointed at this run's port.
        var app = Path.Combine(Root, "app");
        Copy(AppContext.BaseDirectory, app, "Assets", "Resources", "AndroidManifest.xml");
        var data = Path.Combine(Root, "server");
        Copy(Path.Combine(AppContext.BaseDirectory, "data"), data, "apps", "ionic", "images", "footer");
        foreach (var file in Directory.GetFiles(Root, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".png")))
            File.WriteAllText(file, File.ReadAllText(file).Replace("127.0.0.1:5080", "127.0.0.1:" + port));
        Server = new ApiServer(data, port);
        Server.Start();
        var device = new Device(typeof(Sybebex.Resource).Assembly, app, Path.Combine(Root, "data"));
        // The bundle's release URL, as the page's changeionicresourceurl sets it.
        AlriRo.PeristentLayer.PersistentLayer.Instance.Edit().PutString("Ionic Resource Url", Url("ionic/version.txt")).Commit();
        return device;
    }

    /// <summary>The app's preferences; the device is made first, as the app needs its context.</summary>
    public static AlriRo.PeristentLayer.PersistentLayer Prefs
    {
        get
        {
            var device = Device;
            return AlriRo.PeristentLayer.PersistentLayer.Instance;
        }
    }

    public static string Url(string path) => "http://127.0.0.1:" + Server.Port + "/" + path;

    /// <summary>A file in the server's data folder.</summary>
    public static string ServerFile(string path) => Path.Combine(Root, "server", path);

    /// <summary>Replaces a file of the server's data (null removes it) until the returned scope ends.</summary>
    public static IDisposable ServerData(string path, string content)
    {
        var file = ServerFile(path);
        var old = File.Exists(file) ? File.ReadAllText(file) : null;
        Write(file, content);
        return new Scope(() => Write(file, old));
    }

    static void Write(string file, string content)
    {
        if (content == null)
        {
            File.Delete(file);
            return;
        }
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, content);
    }

    class Scope : IDisposable
    {
        readonly Action _end;
        public Scope(Action end) { _end = end; }
        public void Dispose() => _end();
    }

    /// <summary>What the server printed while the action ran.</summary>
    public static string[] ServerLines(Action action)
    {
        var lines = new System.Collections.Generic.List<string>();
        Action<string> print = line => { lock (lines) lines.Add(line); };
        Server.Printed += print;
        try { action(); }
        finally { Server.Printed -= print; }
        lock (lines) return lines.ToArray();
    }

    /// <summary>Taps a bridge command on the top screen's web view.</summary>
    public static string[] Sharp(string action, string data = "", string callback = "cb")
    {
        var json = Newtonsoft.Json.JsonConvert.SerializeObject(new { Action = action, Data = data, Callback = callback });
        return Do(() => Device.Tap("native:ansharp/" + Uri.EscapeDataString(json)));
    }

    /// <summary>Runs SQL on the app's database, its tables made first as the app makes them.</summary>
    public static void Sql(string statement, params object[] args)
    {
        var db = new SQLite.SQLiteConnection(Path.Combine(Home, "zalvemex.db"));
        db.CreateTable<AlriRo.TelmeZa.Tables.Tenant>();
        db.CreateTable<AlriRo.TelmeZa.Tables.ApiCall>();
        db.CreateTable<AlriRo.TelmeZa.Tables.FileManager>();
        db.Execute(statement, args);
    }

    public static void Forget(string key) => Prefs.Edit().RemoveKey(key).Commit();

    static void Copy(string from, string to, params string[] names)
    {
        foreach (var name in names)
        {
            var source = Path.Combine(from, name);
            if (File.Exists(source))
            {
                Directory.CreateDirectory(to);
                File.Copy(source, Path.Combine(to, name));
                continue;
            }
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(to, name, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }
    }

    /// <summary>The events recorded from now on.</summary>
    public static Func<string[]> Watch()
    {
        var from = Device.Events.Count;
        return () => Device.Events.Skip(from).ToArray();
    }

    /// <summary>Launches the app (with an optional link) and waits until the device is idle.</summary>
    public static string[] Open(string uri = null, bool online = true)
    {
        var events = Watch();
        Device.Online = online;
        Device.Launch(uri);
        Device.WaitIdle();
        return NoCrash(events());
    }

    static string[] NoCrash(string[] events)
    {
        Assert.DoesNotContain(events, e => e.StartsWith("[crash]"));
        return events;
    }

    /// <summary>Runs an action on the device and returns the events it led to, once idle.</summary>
    public static string[] Do(Action action)
    {
        var events = Watch();
        action();
        Device.WaitIdle();
        return NoCrash(events());
    }

    /// <summary>Waits (up to 15 s) for an event starting with the text, among those since the watch began.</summary>
    public static string[] Until(Func<string[]> events, string expected)
    {
        for (var i = 0; i < 300 && !events().Any(e => e.StartsWith(expected)); i++)
            Thread.Sleep(50);
        Device.WaitIdle();
        return NoCrash(events());
    }

    /// <summary>The app opened on the corporate dashboard, online.</summary>
    public static void Dashboard()
    {
        Forget("current tenant");
        Forget("Custom Url");
        Forget("flip");
        Open();
    }

    /// <summary>An analytics hit of that tracker ending with the hit's own values (the tracker keeps earlier ones).</summary>
    public static void Hit(string[] events, string tracker, string hit)
    {
        Assert.True(events.Any(e => e.StartsWith("[analytics] " + tracker + " ") && e.EndsWith(" " + hit)), "no hit " + hit + " in:\n" + string.Join("\n", events.Where(e => e.StartsWith("[analytics]"))));
    }

    public static void Has(string[] events, string expected)
    {
        Assert.True(events.Any(e => e.StartsWith(expected)), "no event starting " + expected + " in:\n" + string.Join("\n", events.Where(e => !e.StartsWith("[log] V"))));
    }
}
