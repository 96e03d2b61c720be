/*
 * Dispatches string commands from a hosted view to native actions. TryExecute first handles plain
 * schemes such as tel:, mailto:, map:, sms: and rate:, then splits the rest into an action and
 * data. It looks the action up in a table of handlers, filled by RegisterBaseFeatures at
 * construction and extended through AddEvent. The handlers call empty virtual hooks that a
 * platform subclass overrides, so this class holds the routing and the subclass holds the
 * behaviour. Two handlers work here: anrequest runs an HTTP call with an optional cache in the
 * unit of work, and telmeza runs a request against that unit of work, each answering through an
 * overridable callback.
 */
using AlriRo.TelmeZa;
using AlriRo.TelmeZa.Tables;
using AlriRo.Requests;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace AlriRo
{
    public class ANBridge
    {
        private static string TAG = "ANBridge";
        private TelmeZaUnitOfWork _unitOfWork;
        private string _jwtToken = string.Empty;
        /// <summary>
        /// Maps lowercase action names to handlers that receive the data part of a command as a
        /// string. TryExecute looks names up here, and AddEvent adds to the entries that
        /// RegisterBaseFeatures puts in.
        /// </summary>
        private Dictionary<string, Func<object, object>> _nativeEvents = new Dictionary<string, Func<object, object>>();

        //Event overrides
        public EventHandler NotFound;

        /// <summary>
        /// Builds its own unit of work from the database path. Each constructor runs
        /// RegisterBaseFeatures once; a second run would throw, because Dictionary.Add rejects a
        /// key that is already present.
        /// </summary>
        public ANBridge(string jwt, string dbPath)
        {
            this._jwtToken = jwt;
            _unitOfWork = new TelmeZaUnitOfWork(dbPath);
            RegisterBaseFeatures();
        }

        /// <summary>
        /// Uses the given unit of work as is, so the caller and this bridge share the same
        /// instance.
        /// </summary>
        public ANBridge(string jwt, TelmeZaUnitOfWork unitOfWork)
        {
            this._jwtToken = jwt;
            _unitOfWork = unitOfWork;
            RegisterBaseFeatures();
        }

        /// <summary>
        /// Returns true when the value was handled here and false when the caller should deal with
        /// it itself. A null value throws at the first StartsWith.
        /// </summary>
        public bool TryExecute(string value)
        {

            // Only the lowercase prefix is stripped, so the checks below see the real scheme, e.g.
            // "unsafe:tel:123" becomes "tel:123".
            if (value.StartsWith("unsafe:"))
                value = value.Substring("unsafe:".Length);

            if (value.ToLower().StartsWith("http:") || value.StartsWith("https:") || value.StartsWith("file:"))
                return false;

            if (value.ToLower().StartsWith("native:ionic"))
                return false;

            // These scheme handlers get the whole value with its prefix; only rate: below has its
            // prefix removed first.
            if (value.ToLower().StartsWith("tel:"))
            {
                this.Phone(value);
                return true;
            }

            if (value.ToLower().StartsWith("mailto:"))
            {
                this.Mail(value);
                return true;
            }

            if (value.ToLower().StartsWith("map:"))
            {
                this.Map(value);
                return true;
            }

            if (value.ToLower().StartsWith("sms:"))
            {
                this.SMS(value);
                return true;
            }

            if (value.ToLower().StartsWith("rate:"))
            {
                this.Rate(value.Replace("rate:", ""));
                return true;
            }

            // The lookup is lowercased, so "native:Camera/front" reaches the "camera" handler.
            // Because the schemes above are tested first, "sms:123" goes straight to SMS, while
            // "native:sms/123" goes through the table and passes only "123".
            var request = this.GetRequest(value);
            var customCommandFound = _nativeEvents.TryGetValue(request.Action.ToLower(), out Func<object, object> commandMap);
            if (!customCommandFound)
            {
                // With no matching handler, a native: value goes to View whole, any other
                // non-blank value goes to Browse, and a blank value returns false.
                if (value.StartsWith("native:"))
                    this.View(value);
                else if (!string.IsNullOrWhiteSpace(value))
                    this.Browse(value);
                else
                    return false;
            }
            else
            {
                // Whatever the handler returns is discarded.
                commandMap(request.Data);
            }

            return true;
        }

        /// <summary>
        /// Keys are lowercased before storing, so names differing only in case count as duplicates.
        /// A name already used by a built-in feature returns false and leaves the existing handler
        /// in place.
        /// </summary>
        public bool AddEvent(string key, Func<object, object> handler)
        {
            key = key.ToLower();
            var duplicate = _nativeEvents.ContainsKey(key);
            if (duplicate)
                return false;

            _nativeEvents.Add(key, handler);
            return true;
        }

        /// <summary>
        /// Each hook below does nothing here; a platform subclass overrides the ones it supports,
        /// and the rest stay silent no-ops.
        /// </summary>
        internal virtual void PushLog() { }

        internal virtual void Share() { }

        internal virtual void Phone(string value) { }

        internal virtual void Mail(string value) { }

        internal virtual void Map(string value) { }

        internal virtual void SMS(string value) { }

        internal virtual void Rate(string value) { }

        internal virtual void Camera(string value) { }

        internal virtual void View(string value) { }

        internal virtual void Browse(string value) { }

        internal virtual void ChooseTenant() { }

        internal virtual void PushCategories() { }

        internal virtual void SharedApps() { }

        internal virtual void LoadIonic(string value) { }

        internal virtual void LoadBSideWeb() { }

        internal virtual void LoadASideWeb() { }

        internal virtual void LoadBSide() { }

        internal virtual void CloseActivity() { }

        internal virtual void LoadExternalBrowser(string value) { }

        internal virtual void LoadSettings() { }

        internal virtual void ExternalAuth(string value) { }

        /// <summary>
        /// Removes every "native:" and splits at the first slash, e.g. "native:camera/front/1"
        /// gives action "camera" and data "front/1". With no slash the whole text is the action and
        /// the data is empty.
        /// </summary>
        private ANNativeRequest GetRequest(string url)
        {
            url = url.Replace("native:", "");
            var action = string.Empty;
            var data = string.Empty;
            // The test is greater than 0, not 0 or more, so a string starting with a slash has no
            // split and becomes the action as a whole.
            if (url.IndexOf('/') > 0)
            {
                action = url.Substring(0, url.IndexOf('/'));
                data = url.Substring(url.IndexOf('/') + 1);
            }
            else
            {
                action = url;
            }

            return new ANNativeRequest { Action = action, Data = data };
        }

        /// <summary>
        /// Registers the built-in action names. Handlers that take data pass it on through
        /// ToString, and every handler returns null.
        /// </summary>
        private void RegisterBaseFeatures()
        {
            this._nativeEvents.Add("pushlog", o =>
            {
                PushLog();
                return null;
            });
            this._nativeEvents.Add("camera", o =>
            {
                var value = o.ToString();
                Camera(value);
                return null;
            });
            this._nativeEvents.Add("sms", o =>
            {
                var value = o.ToString();
                SMS(value);
                return null;
            });
            this._nativeEvents.Add("share", o =>
            {
                Share();
                return null;
            });
            this._nativeEvents.Add("rate", o =>
            {
                var value = o.ToString();
                Rate(value);
                return null;
            });
            this._nativeEvents.Add("view", o =>
            {
                var value = o.ToString();
                View(value);
                return null;
            });
            this._nativeEvents.Add("browse", o =>
            {
                var value = o.ToString();
                Browse(value);
                return null;
            });
            // The task from ANApiCaller is not awaited, so TryExecute returns as soon as the call
            // starts and the answer arrives later through ExecCallback.
            this._nativeEvents.Add("anrequest", o =>
            {
                var value = o.ToString();
                ANApiCaller(value);
                return null;
            });
            this._nativeEvents.Add("telmeza", o =>
            {
                var value = o.ToString();
                TelmeZaCaller(value);
                return null;
            });
            this._nativeEvents.Add("tenantlist", o =>
            {
                ChooseTenant();
                return null;
            });
            this._nativeEvents.Add("pushcat", o =>
            {
                PushCategories();
                return null;
            });
            this._nativeEvents.Add("favoriteapps", o =>
            {
                SharedApps();
                return null;
            });
            this._nativeEvents.Add("bsideweb", o =>
            {
                LoadBSideWeb();
                return null;
            });
            this._nativeEvents.Add("close", o =>
            {
                CloseActivity();
                return null;
            });
            this._nativeEvents.Add("asideweb", o =>
            {
                LoadASideWeb();
                return null;
            });
            this._nativeEvents.Add("externalbrowser", o =>
            {
                var value = o.ToString();
                LoadExternalBrowser(value);
                return null;
            });
            this._nativeEvents.Add("settings", o =>
            {
                LoadSettings();
                return null;
            });
            this._nativeEvents.Add("externalauth", o =>
            {
                var value = o.ToString();
                ExternalAuth(value);
                return null;
            });
        }

        /// <summary>
        /// Reads a JSON request with url, method, data, callbacks and cache settings, then answers
        /// through ExecCallback with a status code and body. When caching is on, a fresh stored
        /// result is returned without a network call.
        /// </summary>
        internal virtual async Task ANApiCaller(string value)
        {
            // Turns each slash-quote pair into a backslash-escaped quote before parsing, e.g. /"
            // becomes \".
            value = value.Replace("/\"", "\\\"");
            var request = JsonConvert.DeserializeObject<ANApiRequest>(value);
            var baseUrl = new Uri(request.Url);
            // The cache is looked up by the exact request URL.
            if (request.IsCached == true)
            {
                var callTxt = "";
                var apiCall = _unitOfWork.ApiCall.Get(f => f.EndPoint == request.Url);
                if(apiCall != null)
                {
                    var now = DateTime.UtcNow;
                    var callDuration = (now - apiCall.CallDate).TotalMinutes;

                    // Ages are in minutes on UTC time, e.g. a result stored 10 minutes ago with
                    // Expiration 15 is served from the cache with status OK.
                    if (callDuration <= apiCall.Expiration)
                    {
                        callTxt = apiCall.Data;
                        this.ExecCallback(HttpStatusCode.OK, request.OnSuccess, request.OnError, callTxt);
                        return;
                    }
                }
            }

            try
            {
                using var client = new HttpClient();
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // The app's token goes only to the app's own API.
                if (baseUrl.GetLeftPart(UriPartial.Authority) == new Uri(AppInfo.AppC.core.BuildInfoData.APIv2Url).GetLeftPart(UriPartial.Authority))
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", this._jwtToken);
                // The method is matched case-insensitively against get, post, put and delete.
                var method = request.Method.ToLower();
                var content = string.Empty;
                // A method other than the four below sends no request and leaves this status at
                // Gone.
                var statusCode = HttpStatusCode.Gone;
                if (method == "get")
                {
                    var response = await client.GetAsync(request.Url, HttpCompletionOption.ResponseHeadersRead)
                        .ConfigureAwait(false);
                    statusCode = response.StatusCode;
                    content = await response.Content.ReadAsStringAsync()
                    .ConfigureAwait(false);
                }
                else
                {
                    // Non-GET calls send the request data as a UTF-8 JSON body; the body built
                    // here is not used for delete.
                    var stringContent = new StringContent(request.Data, UnicodeEncoding.UTF8, "application/json");
                    HttpResponseMessage response = new HttpResponseMessage();
                    switch (method)
                    {
                        case "post":
                            response = await client.PostAsync(request.Url, stringContent)
                            .ConfigureAwait(false);
                            statusCode = response.StatusCode;
                            break;
                        case "put":
                            response = await client.PutAsync(request.Url, stringContent)
                            .ConfigureAwait(false);
                            statusCode = response.StatusCode;
                            break;
                        case "delete":
                            response = await client.DeleteAsync(request.Url)
                            .ConfigureAwait(false);
                            statusCode = response.StatusCode;
                            break;
                    }
                    content = await response.Content.ReadAsStringAsync()
                        .ConfigureAwait(false);
                }

                // The callback runs before the result is cached, and only an OK response on a
                // cached request is stored, with a fresh UTC time and the request's expiry.
                this.ExecCallback(statusCode, request.OnSuccess, request.OnError, content);
                if(statusCode == HttpStatusCode.OK && request.IsCached)
                {
                    this._unitOfWork.ApiCall.InsertOrReplace(new ApiCall
                    {
                        CallDate = DateTime.UtcNow,
                        Data = content,
                        EndPoint = request.Url,
                        Expiration = request.ExpireMin
                    });
                }
            }
            catch (Exception ex)
            {

                // Any failure, including a network error, is reported to the caller as BadRequest
                // with the exception message as the body.
                this.ExecCallback(HttpStatusCode.BadRequest, request.OnSuccess, request.OnError, ex.Message);
                TraceLog.Unexpected(TAG, ex, "ANApiCaller");
            }
        }

        /// <summary>
        /// Passes the parsed request to the unit of work and sends its result text to the request's
        /// callback.
        /// </summary>
        internal virtual void TelmeZaCaller(string value)
        {
            TelmeZa.Helpers.TelmeZaRequest request = null;
            try
            {
                request = JsonConvert.DeserializeObject<TelmeZa.Helpers.TelmeZaRequest>(value);
                string result = "";
                // The boolean from TryExecute is not checked, so the result text goes to the
                // callback either way.
                _unitOfWork.TryExecute(request, out result);
                this.SharpCallback(request.Callback, result);
            }
            catch (Exception ex)
            {
                // If parsing failed, request is still null and the callback name passed is null.
                this.SharpCallback(request?.Callback, ex.Message);
                TraceLog.Unexpected(TAG, ex, "TelmeZaCaller");
            }
        }

        /// <summary>
        /// Empty delivery hooks for results; a subclass decides how the named callbacks reach the
        /// caller.
        /// </summary>
        internal virtual void ExecCallback(HttpStatusCode status, string onSuccess, string onError, string result) { }
        internal virtual void SharpCallback(string callback, string result) { }
    }
}
