// Replacement for the app's API server and the Ionic bundle's release host, which cannot be had:
// a small HTTP server on 127.0.0.1 that answers from a data folder, with no canned answers.
//   GET  apps/{appId}/appinfo                                  data/apps/{appId}/appinfo.json
//   GET  apps/{appId}/tenants/{tenantId}                       data/apps/{appId}/tenants/{tenantId}.json
//        (404 when there is no such file, 410 for a record marked "Removed", 500 for one that does not parse)
//   GET  apps/{appId}/push/{logId}                             data/apps/{appId}/push/{logId}.json
//   POST apps/{appId}/tenants/{tenantId}/createtrackingentry   kept in memory and printed
//   GET  anything else                                         the file under data/, as is
// Usage: ApiServer [--port 5080] [--data DIR]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

public class ApiServer : IDisposable
{
    readonly HttpListener _listener = new HttpListener();
    readonly string _data;

    /// <summary>The tracking entries posted so far, each as "app tenant label metadata".</summary>
    public List<string> TrackingEntries { get; } = new List<string>();
    public event Action<string> Printed;

    public ApiServer(string dataFolder, int port)
    {
        _data = Path.GetFullPath(dataFolder);
        Port = port;
        _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
    }

    public int Port { get; }

    public void Start()
    {
        _listener.Start();
        Task.Run(Serve);
    }

    public void Dispose() => _listener.Close();

    void Print(string line) { Console.WriteLine(line); Printed?.Invoke(line); }

    async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; }
            _ = Task.Run(() => Handle(context));
        }
    }

    void Handle(HttpListenerContext context)
    {
        var request = context.Request;
        var path = Uri.UnescapeDataString(request.Url.AbsolutePath).Trim('/');
        int status;
        byte[] body = new byte[0];
        try
        {
            status = Answer(request, path, ref body);
        }
        catch (Exception e)
        {
            status = 500;
            body = Encoding.UTF8.GetBytes(e.Message);
        }
        Print("[server] " + request.HttpMethod + " /" + path + " " + status);
        var response = context.Response;
        response.StatusCode = status;
        response.ContentLength64 = body.Length;
        response.OutputStream.Write(body, 0, body.Length);
        response.Close();
    }

    int Answer(HttpListenerRequest request, string path, ref byte[] body)
    {
        var tracking = Regex.Match(path, @"^apps/(\d+)/tenants/(\d+)/createtrackingentry$");
        if (request.HttpMethod == "POST" && tracking.Success)
        {
            string json;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                json = reader.ReadToEnd();
            var entry = JsonDocument.Parse(json).RootElement;
            var line = "app=" + tracking.Groups[1].Value + " tenant=" + tracking.Groups[2].Value
                + " label=" + entry.GetProperty("Label").GetString() + " " + entry.GetProperty("Metadata").GetString();
            lock (TrackingEntries)
                TrackingEntries.Add(line);
            Print("[tracking] " + line);
            return 200;
        }
        if (request.HttpMethod != "GET")
            return 405;

        string file;
        var api = Regex.Match(path, @"^apps/(\d+)/(appinfo|tenants/\d+|push/\d+)$");
        file = Path.Combine(_data, api.Success ? path + ".json" : path);
        if (!Path.GetFullPath(file).StartsWith(_data + Path.DirectorySeparatorChar) || !File.Exists(file))
            return 404;
        body = File.ReadAllBytes(file);
        if (api.Success && path.Contains("/tenants/"))
        {
            var tenant = JsonDocument.Parse(body).RootElement;
            if (tenant.TryGetProperty("Removed", out var removed) && removed.GetBoolean())
                return 410;
        }
        return 200;
    }

    static int Main(string[] args)
    {
        var port = 5080;
        var data = Path.Combine(AppContext.BaseDirectory, "data");
        for (var i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--port") port = int.Parse(args[i + 1]);
            else if (args[i] == "--data") data = args[i + 1];
        }
        using (var server = new ApiServer(data, port))
        {
            server.Start();
            Console.WriteLine("[server] listening on http://127.0.0.1:" + port + "/ with data " + data);
            new System.Threading.ManualResetEvent(false).WaitOne();
        }
        return 0;
    }
}
