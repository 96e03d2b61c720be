/*
 * Reads app settings, tenants and push log entries from a remote JSON API over one shared
 * HttpClient. The client is built on first use from the build settings on AppC.core, with that
 * API's base address and bearer token, so those settings must be filled in before any fetch runs.
 * Each fetch builds a relative endpoint from app and item ids, sends a GET and deserializes the
 * JSON body with Json.NET into a model. Most failures are logged, reported through AppC.Analytics
 * and turned into a null result. FetchPushLogAsync instead rethrows most exceptions.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Threading.Tasks;
using AlriRo.AppInfo;
using AlriRo.TelmeZa.Tables;
using Newtonsoft.Json;

namespace AlriRo.API
{
    public class ANAPI
    {
        /// <summary>
        /// Shared by every request, so the base address, Accept header and bearer token set in
        /// GetClient apply to all calls.
        /// </summary>
        private static Lazy<HttpClient> _client;
        private const string TAG = "ANAPI";

        static ANAPI()
        {
            HttpClient GetClient()
            {
                // The handler is added when the client is first built, and it affects every
                // request in the process. It is added again only if building the client failed.
                ServicePointManager.ServerCertificateValidationCallback += (o, certificate, chain, errors) => { return errors == SslPolicyErrors.None; };

                // Read once, when the client is built; a later change to the URL or token has no
                // effect once a client exists.
                var authInfo = AppC.core.BuildInfoData;

                // Throwing here leaves the Lazy unset, so a later use of Client tries again once
                // the settings are filled in.
                if (string.IsNullOrWhiteSpace(authInfo.APIv2Url) || string.IsNullOrWhiteSpace(authInfo.APIv2Token))
                {
                    throw new InvalidOperationException("No API Url or Token provided");
                }

                var client = new HttpClient();

                // Endpoints are relative, so they resolve against this address by standard Uri
                // rules: a base ending in "/v2/" plus "apps/5/appinfo" gives
                // ".../v2/apps/5/appinfo", but without the trailing slash the "v2" segment is
                // replaced.
                client.BaseAddress = new Uri(authInfo.APIv2Url, UriKind.Absolute);

                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authInfo.APIv2Token);
                client.DefaultRequestHeaders.UserAgent.Clear();

                return client;
            };

            // With PublicationOnly, threads that race on first use may each run GetClient, but
            // only one client is kept and returned to all of them.
            _client = new Lazy<HttpClient>(GetClient, System.Threading.LazyThreadSafetyMode.PublicationOnly);
        }

        /// <summary>
        /// Reading Client throws InvalidOperationException while the URL or token is blank; each
        /// fetch reads it inside its try block, so this turns into that fetch's failure path.
        /// </summary>
        static HttpClient Client
        {
            get
            {
                return _client.Value;
            }
        }

        /// <summary>
        /// Fetches the settings of the current app, taking the id from AppC.core.CurrentAppInfo.
        /// Returns null on a non-success status without logging, and also on any exception after
        /// logging and reporting it.
        /// </summary>
        public static async Task<AppInfoXML> FetchAppInfoAsync()
        {
            try
            {
                string endpoint = string.Format("apps/{0}/appinfo", AppC.core.CurrentAppInfo.AppId);
                // ResponseHeadersRead returns once the headers arrive, so the status can be
                // checked before the body is read below.
                HttpResponseMessage response = await Client.GetAsync(endpoint, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    return null;
                }

                string resourceText = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                // Json.NET builds the model with its parameterless constructor, so fields missing
                // from the JSON keep the constructor's values, for example Orientation stays
                // "auto" and WebVersion stays "0".
                AppInfoXML myModel = JsonConvert.DeserializeObject<AppInfoXML>(resourceText);

                return myModel;
            }
            catch (Exception ex)
            {
                TraceLog.Unexpected(TAG, ex, "FetchAppInfoAsync");
                AppC.Analytics.SendError(ErrorBuilder.New(ex, false), TAG, "FetchAppInfoAsync");
                return null;
            }
        }
        
        /// <summary>
        /// Blocking copy of FetchAppInfoAsync that waits on .Result on the calling thread.
        /// Exceptions raised through .Result arrive wrapped in an AggregateException, and the catch
        /// below handles those too.
        /// </summary>
        public static AppInfoXML FetchAppInfoSync()
        {
            try
            {
                string endpoint = string.Format("apps/{0}/appinfo", AppC.core.CurrentAppInfo.AppId);
                HttpResponseMessage response = Client.GetAsync(endpoint).Result;

                if (!response.IsSuccessStatusCode)
                {
                    return null;
                }

                string resourceText = response.Content.ReadAsStringAsync().Result;
                AppInfoXML myModel = JsonConvert.DeserializeObject<AppInfoXML>(resourceText);

                return myModel;
            }
            catch (Exception ex)
            {
                TraceLog.Unexpected(TAG, ex, "FetchAppInfoSync");
                AppC.Analytics.SendError(ErrorBuilder.New(ex, false), TAG, "FetchAppInfoSync");
                return null;
            }
        }

        /// <summary>
        /// A tenantId of -1 skips the request and returns null. Otherwise the result is null on a
        /// failed status, on a tenant marked Disabled or on any exception, so callers cannot tell
        /// these cases apart.
        /// </summary>
        public static async Task<Tenant> FetchTenantAsync(int appId, int tenantId)
        {
            if (tenantId == -1)
            {
                TraceLog.Verbose(TAG, "Skipping tenant lookup (-1)");
                return null;
            }

            try
            {
                string endpoint = string.Format("apps/{0}/tenants/{1}", appId, tenantId);
                HttpResponseMessage response = await Client.GetAsync(endpoint, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    // NotFound and Gone get their own log messages. Every other failed status is
                    // logged and reported with the flag passed to ErrorBuilder.New set to true.
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                            break;
                        case HttpStatusCode.NotFound:
                            AppC.Analytics.SendError(ErrorBuilder.New(new Exception(), false).SetTracked(response.StatusCode), TAG, "FetchTenantAsync");
                            TraceLog.Error(TAG, "The tenant: {0} was not found for app: {1}", tenantId, appId);
                            return null;
                        case HttpStatusCode.Gone:
                            AppC.Analytics.SendError(ErrorBuilder.New(new Exception(), false).SetTracked(response.StatusCode), TAG, "FetchTenantAsync");
                            TraceLog.Error(TAG, "The tenant: {0} is no longer available for app: {1}", tenantId, appId);
                            return null;
                        default:
                            TraceLog.Error(TAG, "Got '{0}' when Fetching Tenants for App Id: {1} Tenant Id: {2}", response.StatusCode, appId, tenantId);
                            AppC.Analytics.SendError(ErrorBuilder.New(new Exception(), true).SetTracked(response.StatusCode), TAG, "FetchTenantAsync");
                            return null;
                    }
                }

                TenantAPIResponse responseVal = JsonConvert.DeserializeObject<TenantAPIResponse>(await response.Content.ReadAsStringAsync());

                // A tenant the API marks Disabled is treated like one that does not exist.
                if (responseVal.Disabled)
                {
                    return null;
                }

                return responseVal.ToTenant();
            }
            catch (Exception ex)
            {
                TraceLog.Unexpected(TAG, ex, "FetchTenantAsync");
                AppC.Analytics.SendError(ErrorBuilder.New(ex, false), TAG, "FetchTenantAsync");
                return null;
            }
        }

        /// <summary>
        /// Fetches one push entry and maps it to a Log. A failed status or an AggregateException
        /// only logs and returns null. Any other exception is logged, reported and then rethrown to
        /// the caller.
        /// </summary>
        public static async Task<Log> FetchPushLogAsync(int appId, int logId)
        {
            try
            {
                string endpoint = string.Format("apps/{0}/push/{1}", appId, logId);
                HttpResponseMessage response = await Client.GetAsync(endpoint, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    TraceLog.Error(TAG, "Got '{0}' when Fetching Tenants for App Id: {1}", response.StatusCode, appId);
                    return null;
                }

                PushAPIResponse responseVal = JsonConvert.DeserializeObject<PushAPIResponse>(await response.Content.ReadAsStringAsync());
                return responseVal.ToLogs();
            }
            catch (AggregateException ex)
            {
                TraceLog.Unexpected(TAG, ex, "FetchPushLogAsync");
                return null;

            }
            catch (Exception ex)
            {
                TraceLog.Unexpected(TAG, ex, "FetchPushLogAsync");
                AppC.Analytics.SendError(ErrorBuilder.New(ex, true), TAG, "FetchPushLogAsync");
                throw;
            }
        }
    }
}
