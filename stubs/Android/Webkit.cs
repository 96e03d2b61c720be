// Stand-in for Android.Webkit: a web view that runs no page. LoadUrl records the URL and finishes
// the page on the UI thread (the client's OnPageFinished, the chrome client's progress 100); an
// http(s) URL while offline, or a file:// URL with no file, fails through OnReceivedError.
// Scripts are recorded and answer "null". A tap goes through ShouldOverrideUrlLoading first.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Views;

namespace Android.Webkit
{
    public enum CacheModes { NoCache = 2 }
    public enum ClientError { HostLookup = -2, FileNotFound = -14 }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public interface IWebResourceRequest
    {
        Net.Uri Url { get; }
        bool IsForMainFrame { get; }
    }

    /// <summary>A page's own address: the device loads no sub-resources.</summary>
    class WebResourceRequest : IWebResourceRequest
    {
        public WebResourceRequest(string url) { Url = Net.Uri.Parse(url); }
        public Net.Uri Url { get; }
        public bool IsForMainFrame => true;
    }

    public class WebResourceError : Java.Lang.Object
    {
        public WebResourceError(ClientError code, string description) { ErrorCode = code; Description = description; }
        public ClientError ErrorCode { get; }
        public string Description { get; }
    }

    public class WebResourceResponse : Java.Lang.Object { }

    public class WebSettings : Java.Lang.Object
    {
        public enum PluginState { On }
        public enum LayoutAlgorithm { SingleColumn = 1 }

        public bool AllowFileAccess { get; set; }
        public bool AllowFileAccessFromFileURLs { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public bool JavaScriptEnabled { get; set; }
        public bool JavaScriptCanOpenWindowsAutomatically { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool UseWideViewPort { get; set; }
        public bool LoadWithOverviewMode { get; set; }
        public bool LoadsImagesAutomatically { get; set; }
        public bool AllowContentAccess { get; set; }
        public CacheModes CacheMode { get; set; }
        /// <summary>
        /// These setters do nothing, and no setting is read when a page loads here, unlike Android,
        /// where they change how the page runs.
        /// </summary>
        public void SetPluginState(PluginState state) { }
        public void SetLayoutAlgorithm(LayoutAlgorithm algorithm) { }
        public void SetSupportMultipleWindows(bool support) { }
        public void SetAppCacheEnabled(bool enabled) { }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => ShouldOverrideUrlLoading(view, request.Url.ToString());
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
        public virtual void OnPageFinished(WebView view, string url) { }
        public virtual void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl) { }
        public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
            => OnReceivedError(view, error.ErrorCode, error.Description, request.Url.ToString());
        public virtual WebResourceResponse ShouldInterceptRequest(WebView view, string url) => null;
        public virtual void DoUpdateVisitedHistory(WebView view, string url, bool isReload) { }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual void OnProgressChanged(WebView view, int newProgress) { }
    }

    public class CookieManager : Java.Lang.Object
    {
        public static CookieManager Instance { get; } = new CookieManager();
        /// <summary>
        /// HasCookies is fixed at true in this stub, while Android's CookieManager reports whether
        /// a cookie is stored; RemoveAllCookie here only records an event.
        /// </summary>
        public bool HasCookies => true;
        public void RemoveAllCookie() => Device.Current.Record("cookies", "removed");
    }

    public class WebView : ViewGroup
    {
        WebViewClient _client = new WebViewClient();
        WebChromeClient _chrome;
        readonly List<string> _history = new List<string>();
        int _index = -1;

        public WebView(Context context) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        public string Title { get; private set; }

        /// <summary>
        /// These bodies are empty in the stub; Android's WebView turns on remote debugging, clears
        /// the cache and form data, pauses the page and releases the view.
        /// </summary>
        public static void SetWebContentsDebuggingEnabled(bool enabled) { }
        public void SetWebViewClient(WebViewClient client) => _client = client;
        public void SetWebChromeClient(WebChromeClient client) => _chrome = client;
        public void ClearCache(bool includeDiskFiles) { }
        public void ClearFormData() { }
        public void OnPause() { }
        public void Destroy() { }

        public void ClearHistory()
        {
            _history.Clear();
            _index = -1;
        }

        public void LoadUrl(string url)
        {
            _history.RemoveRange(_index + 1, _history.Count - _index - 1);
            _history.Add(url);
            _index = _history.Count - 1;
            Open(url, false);
        }

        public void Reload() { if (Url != null) Open(Url, true); }
        public bool CanGoBack() => _index > 0;

        public void GoBack()
        {
            if (CanGoBack())
                Open(_history[--_index], false);
        }

        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            Device.Current.Record("script", Name + " " + script);
            if (resultCallback != null)
                Device.Current.Post(() => resultCallback.OnReceiveValue(new Java.Lang.String("null")));
        }

        /// <summary>The page (the device's tap) navigates: the client may take it, else it loads.</summary>
        internal void Navigate(string url)
        {
            Device.Current.Record("tap", Name + " " + url);
            if (!_client.ShouldOverrideUrlLoading(this, new WebResourceRequest(url)))
                LoadUrl(url);
        }

        void Open(string url, bool isReload)
        {
            Device.Current.Record("load", Name + " " + url);
            Url = url;
            Title = null;
            var client = _client;
            Device.Current.Post(() =>
            {
                var error = Failure(url);
                if (error != null)
                {
                    client.OnReceivedError(this, new WebResourceRequest(url), error);
                    return;
                }
                client.DoUpdateVisitedHistory(this, url, isReload);
                client.OnPageFinished(this, url);
                _chrome?.OnProgressChanged(this, 100);
            });
        }

        WebResourceError Failure(string url)
        {
            var uri = Net.Uri.Parse(url);
            if ((uri.Scheme == "http" || uri.Scheme == "https") && !Device.Current.Online)
                return new WebResourceError(ClientError.HostLookup, "net::ERR_INTERNET_DISCONNECTED");
            if (uri.Scheme != "file")
                return null;
            var path = Uri.UnescapeDataString(url.Substring("file://".Length).Split('#', '?')[0]);
            if (path.StartsWith("/android_asset/"))
                path = Path.Combine(Device.Current.AppFolder, "Assets", path.Substring("/android_asset/".Length));
            if (!File.Exists(path))
                return new WebResourceError(ClientError.FileNotFound, "net::ERR_FILE_NOT_FOUND");
            var title = Regex.Match(File.ReadAllText(path), "<title>(.*?)</title>", RegexOptions.Singleline);
            // Only a file page gets a title here, read from its <title> text; an http(s) page
            // keeps a null Title, whereas Android takes it from the loaded document.
            Title = title.Success ? title.Groups[1].Value.Trim() : null;
            return null;
        }
    }
}
