/*
 * Posts one tracking record per call to the configured API. RegisterANTrackingEvent forwards to
 * InsertANTrackingRecord. That method resolves the app and tenant ids, builds an ANTracking with
 * its MetaData as nested JSON, and posts it through a single shared HttpClient that GetClient
 * creates on first use. The outcome goes to the static ANTrackingSuccess flag instead of being
 * returned or thrown, so callers read that flag after awaiting.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using AlriRo.TelmeZa.Tables;
using AlriRo.AppInfo;
using AlriRo.PeristentLayer;
using Newtonsoft.Json;

namespace AlriRo.API
{
    /// <summary>
    /// For 3.5 in app Downloads to record our usage
    /// </summary>
    public static class ANTrackingAPI
    {
        private const string TAG = "ANTrackingAPI";
        /// <summary>
        /// Created once on first use and reused for every later call. Its base address and bearer
        /// token are fixed at that moment, so later changes to the build info do not reach it.
        /// </summary>
        private static HttpClient _client;
        /// <summary>
        /// Shared by all calls, so when calls overlap it holds whichever one finished last.
        /// </summary>
        public static bool ANTrackingSuccess { get; set; }

        /// <summary>
        /// Get a new Http Client config for Down API
        /// </summary>
        /// <returns>The client.</returns>
        private static HttpClient GetClient()
        {
            if (_client != null)
                return _client;

            // Checked before the client is cached, so a missing URL or token throws on every call
            // until both are set. The throw is caught by InsertANTrackingRecord's catch block.
            if (string.IsNullOrWhiteSpace(AppC.core.BuildInfoData.APIv2Url) || 
                string.IsNullOrWhiteSpace(AppC.core.BuildInfoData.APIv2Token))
            {
                TraceLog.Error(TAG, "No API Url or Token provided");
                throw new InvalidOperationException("No API Url or Token provided");
            }

            _client = new HttpClient();

            _client.BaseAddress = new Uri(AppC.core.BuildInfoData.APIv2Url);
            _client.DefaultRequestHeaders.Accept.Clear ();
            _client.DefaultRequestHeaders.Accept.Add (new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue ("application/json"));
            _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", AppC.core.BuildInfoData.APIv2Token);
            _client.DefaultRequestHeaders.UserAgent.Clear();

            return _client;
        }

        /// <summary>
        /// To send off tracking records to new API
        /// </summary>
        /// <returns>DeviceID, Timestamp, and Metadata to parser</returns>
        public static async Task RegisterANTrackingEvent(string eventLabel, string OS, string deviceID,
            string category, string action = "none", string label = "none")
        {
            await InsertANTrackingRecord(eventLabel, OS, deviceID, category, action, label).ConfigureAwait(false);
        }

        private static async Task InsertANTrackingRecord(string eventLabel, string OS, string deviceID,
            string category, string action = "none", string label = "none")
        {
            int appId = AppC.core.CurrentAppInfo.AppId;
            // If no tenant is current, falls back to the persisted tenant id, or 0 when none is
            // stored.
            int tntID = (AppC.tenUtil.CurrentTenant == null)
                        ? PersistentLayer.Instance.GetInt("Ionic Tenant ID", 0)
                        : AppC.tenUtil.CurrentTenant.Id;

            // Relative path joined to the client's base address. For example, app 12 and tenant 3
            // give apps/12/tenants/3/createtrackingentry.
            var url = "apps/" + AppC.core.CurrentAppInfo.AppId + "/tenants/" + tntID + "/createtrackingentry"; 
            try
            {
                ANTracking data = new ANTracking
                {
                    AppId = appId,
                    TenantId = tntID,
                    DeviceId = deviceID,
                    Timestamp = DateTime.UtcNow,
                    Label = eventLabel,
                    Metadata = JsonConvert.SerializeObject(new MetaData
                    {
                        EventCategory = category,
                        EventAction = action,
                        EventLabel = label,
                        OS = OS
                    })
                };

                string json = JsonConvert.SerializeObject(data);
                StringContent body = new StringContent(json, Encoding.UTF8, "application/json");

                HttpResponseMessage resp = await GetClient().PostAsync(url, body).ConfigureAwait(false);

                // Only 200 counts as success. Any other status, including other 2xx codes, is
                // logged and clears the flag.
                if (resp.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    ANTrackingSuccess = true;
                    return;
                }
                else
                {
                    TraceLog.Error(TAG, "Failed to send ANTracking download record for app: '{0}', tenant: {1}. Error code: {2}",
                                   AppC.core.CurrentAppInfo.AppId, tntID, resp.StatusCode);
                    ANTrackingSuccess = false;

                }

            }
            catch (Exception ex)
            {
                AppC.Analytics.SendError(ErrorBuilder.New(ex), TAG, "InsertANTrackingRecord");
                TraceLog.Unexpected(TAG, ex, "InsertANTrackingRecord");
                ANTrackingSuccess = false;
            }
        }
    }
}
