// The start: prepares the stand-in device (the app's build output, a data folder that lasts
// between runs), launches the app and reads commands from standard input, printing every event.
//   open [URI] | tap [VIEW-ID] URL | tap VIEW-ID | push KEY=VALUE... | notification | back | offline | online
//   | install PACKAGE | notifications on|off | quit
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android;

class Program
{
    static int Main(string[] args)
    {
        var data = args.Length > 0 ? args[0] : "device-data";
        var device = new Device(typeof(Sybebex.Resource).Assembly, AppContext.BaseDirectory, data);
        device.EventRecorded += line => Console.WriteLine(line);
        Console.WriteLine("[device] data folder " + device.DataFolder);
        // The bundle's release URL, as the page's changeionicresourceurl sets it: the server replacement's.
        var prefs = AlriRo.PeristentLayer.PersistentLayer.Instance;
        if (!prefs.HasKey("Ionic Resource Url"))
            prefs.Edit().PutString("Ionic Resource Url", XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Assets", "buildinfo.xml")).Root.Element("APIv2Url").Value + "ionic/version.txt").Commit();
        device.Launch();
        device.WaitIdle();
        string input;
        while ((input = Console.ReadLine()) != null)
        {
            var words = input.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                continue;
            switch (words[0])
            {
                case "open": device.Launch(words.Length > 1 ? words[1] : null); break;
                case "tap" when words.Length > 2 && !words[1].Contains(':'): device.Tap(string.Join(' ', words.Skip(2)), words[1]); break;
                case "tap" when words.Length == 2 && !words[1].Contains(':'): device.Tap(null, words[1]); break;
                case "tap" when words.Length > 1: device.Tap(string.Join(' ', words.Skip(1))); break;
                case "push": device.Push(PushData(words.Skip(1))); break;
                case "notification": device.TapNotification(); break;
                case "back": device.Back(); break;
                case "offline": device.Online = false; Console.WriteLine("[device] offline"); break;
                case "online": device.Online = true; Console.WriteLine("[device] online"); break;
                case "install" when words.Length > 1: device.InstalledApps.Add(words[1]); Console.WriteLine("[device] installed " + words[1]); break;
                case "notifications" when words.Length > 1: device.NotificationsEnabled = words[1] == "on"; Console.WriteLine("[device] notifications " + (device.NotificationsEnabled ? "on" : "off")); break;
                case "quit": return 0;
                default: Console.WriteLine("[device] commands: open [URI], tap [VIEW-ID] URL, tap VIEW-ID, push KEY=VALUE..., notification, back, offline, online, install PACKAGE, notifications on|off, quit"); break;
            }
            device.WaitIdle();
        }
        return 0;
    }

    /// <summary>KEY=VALUE pairs; a word without '=' goes on with the value before it.</summary>
    static Dictionary<string, string> PushData(IEnumerable<string> words)
    {
        var data = new Dictionary<string, string>();
        string key = null;
        foreach (var word in words)
        {
            var kv = word.Split('=', 2);
            if (kv.Length == 2)
                data[key = kv[0]] = kv[1];
            else if (key != null)
                data[key] += " " + word;
        }
        return data;
    }
}
