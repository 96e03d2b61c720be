/*
 * Keeps two lazily loaded settings objects for the app: build info and app info. App info comes
 * from a saved XML file under DataPath or from the bundled copy. UpdateAppInfo fetches a newer
 * copy from the API, swaps it in under the same lock the lazy load uses, and then writes it to
 * that file so later loads pick it up. ShareContent and GetFixedFooterUrl derive values from these
 * two objects.
 */
using System;
using AlriRo.API;
using AlriRo.TelmeZa.Tables;
using Android.OS;
using System.IO;
using System.Xml.Serialization;
using System.Xml;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;

namespace AlriRo.AppInfo
{
    public abstract class AppCore
    {
        private const string TAG = "AppCore";

        /// <summary>
        /// Null means not loaded yet; both CurrentAppInfo and UpdateAppInfo write it only while
        /// holding _lock.
        /// </summary>
        protected AppInfoXML _curAppInfo;

        protected BuildInfo _buildInfo;

        /// <summary>
        /// Shared by CurrentAppInfo and UpdateAppInfo, so a first load and a fetched update never
        /// assign _curAppInfo at the same time.
        /// </summary>
        private readonly object _lock = new object();

        public abstract string DataPath { get; }

        public abstract AppInfoXML LoadBundleAppInfo();

        public abstract BuildInfo LoadBuildInfo();

        public TenantUtility tenUtility => AppC.tenUtil;

        public virtual BuildInfo BuildInfoData
        {
            get
            {
                // Loaded on first access without a lock; a failure is logged and rethrown and
                // leaves _buildInfo null, so the next access calls LoadBuildInfo again.
                if (_buildInfo == null)
                {
                    try
                    {
                        _buildInfo = LoadBuildInfo();
                    }
                    catch (Exception e)
                    {
                        TraceLog.Unexpected(TAG, e, "BuildInfoData");
                        throw;
                    }
                }
                return _buildInfo;
            }
        }

        public virtual AppInfoXML CurrentAppInfo
        {
            get
            {
                if (_curAppInfo == null)
                {
                    lock(_lock)
                    {
                        // Checked again because another thread may have finished loading, or
                        // UpdateAppInfo may have set a value, while this one waited for the lock.
                        if (_curAppInfo != null)
                            return _curAppInfo;
                        string appInfo = Path.Combine(DataPath, "appinfo.xml");
                        try
                        {
                            // A saved copy in DataPath takes precedence. The bundled copy is used
                            // when no file exists, when it does not parse or when deserializing
                            // yields null.
                            if (File.Exists(appInfo))
                            {
                                using (var fs = File.OpenRead(appInfo))
                                {
                                    XmlSerializer xSer = new XmlSerializer(typeof(AppInfoXML));
                                    _curAppInfo = (AppInfoXML)xSer.Deserialize(fs);
                                    if (_curAppInfo == null)
                                    {
                                        _curAppInfo = LoadBundleAppInfo();
                                    }
                                }
                            }
                            else
                            {
                                _curAppInfo = LoadBundleAppInfo();
                            }
                        }
                        catch (InvalidOperationException ex)
                        {
                            // A malformed saved copy gives way to the bundled one.
                            TraceLog.Unexpected(TAG, ex, "CurrentAppInfo");
                            _curAppInfo = LoadBundleAppInfo();
                        }
                        catch (IOException ex)
                        {
                            // After an IOException _curAppInfo stays null, so this getter returns
                            // null and the next access tries again.
                            TraceLog.Unexpected(TAG, ex, "CurrentAppInfo");
                        }
                    }
                    
                }

                return _curAppInfo;
            }
        }


        public virtual string ShareContent
        {
            get
            {
                string st = string.Empty;
                try
                {
                    st = CurrentAppInfo.ShareContent;
                    Tenant t = tenUtility.CurrentTenant;
                    if (t != null && t.Id != 0)
                    {
                        // Splitting drops empty tokens, so runs of spaces collapse. Every word but
                        // the last is kept with one trailing space, and the tenant's last word
                        // replaces the last one. For example, "Get the app X" with tenant text
                        // "Try Y" gives "Get the app Y". A one-word base gives only the tenant's
                        // word.
                        var currentWords = st.Split(' ').Where(s => !string.IsNullOrWhiteSpace(s)).ToList();
                        string newSt = string.Empty;
                        for (int i = 0; i < currentWords.Count() - 1; i++)
                        {
                            newSt += currentWords[i] + " ";
                        }
                        // Add The Last One
                        var last = t.ShareContent.Split(' ');
                        newSt += last[last.Length - 1];
                        st = newSt;
                    }

                    // Empty or whitespace-only text is reported as null rather than as an empty
                    // string.
                    if (string.IsNullOrWhiteSpace(st))
                    {
                        return null;
                    }
                }
                catch (Exception e)
                {
                    // Any failure, such as a null CurrentAppInfo, is logged and sent to analytics,
                    // and the getter then returns st as far as it had been built.
                    TraceLog.Unexpected(TAG, e, "ShareContent");
                    AppC.Analytics.SendError<AppCore>(ErrorBuilder.New(e, false), "ShareContent");
                }

                return st;
            }
        }

        public void UpdateAppInfo()
        {
            var newInfo = ANAPI.FetchAppInfoSync();
            // A failed or empty fetch leaves both the in-memory copy and the saved file unchanged.
            if (newInfo == null) return;

            // Update the Core Property
            lock (_lock)
            {
                // Memory is updated before the file is written, so a failed write still leaves the
                // new info in use until the process ends.
                _curAppInfo = newInfo;
            }

            // Update the local File
            var path = Path.Combine(DataPath, "appinfo.xml");
            try
            {
                var xSer = new XmlSerializer(typeof(AppInfoXML));
                // FileMode.Create truncates any existing file, so an earlier, longer copy leaves
                // no trailing bytes.
                using (var fs = File.Open(path, FileMode.Create))
                {
                    xSer.Serialize(fs, newInfo);
                    fs.Close();
                }
            }
            catch (Exception e)
            {
                TraceLog.Unexpected(TAG, e, "UpdateAppInfo");
            }
        }

        private AppInfoXML RetrieveFromXML(string path)
        {
            // Any error from reading or deserializing propagates to the caller.
            XmlReader x = XmlReader.Create(path);
            XmlSerializer xmlSer = new XmlSerializer(typeof(AppInfoXML));
            var rp = (AppInfoXML)xmlSer.Deserialize(x);
            return rp;
        }

        public virtual string GetFixedFooterUrl(string fUrl)
        {
            if (string.IsNullOrWhiteSpace(fUrl))
            {
                return null;
            }

            // fUrl is resolved relative to the API base. With a base ending in "/v2/", "terms"
            // resolves to ".../v2/terms". Without the trailing slash it resolves to ".../terms",
            // and an absolute fUrl is used unchanged.
            var baseUri = new Uri(this.BuildInfoData.APIv2Url);
            Uri uri;
            if (Uri.TryCreate(baseUri, fUrl, out uri))
            {
                return uri.ToString();
            }
            return null;
        }
    }
}
