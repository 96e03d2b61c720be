/*
 * Keeps a live folder of app files in step with an XML manifest published on a server. DoUpdate
 * downloads that manifest into a temp folder, and CompareIonicFileVersions sets it against the
 * manifest in the live folder to pick files to fetch and files to delete. Every picked file is
 * downloaded into the temp folder. Only when all downloads succeed are files moved into the live
 * folder, with the manifest replaced last. MoveToLiveIfNotExist instead seeds an absent live
 * folder from a local copy. IsWithinFolder guards the file targets, and progress for all steps
 * goes to one IProgress<DownloadBytesProgress> reporter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.IO;
using System.Net.Http;
using System.Net;
using AlriRo;
using AppInfo = AlriRo.AppInfo;
using IonicClientApp.ShareLib.Core;

namespace GaldaLin.TouchApp.Viewer.Ionic
{
    public class IonicDownloader
    {
        const String TAG = "IonicDownloader";
        private DirectoryInfo _liveFolder;
        private DirectoryInfo _tempFolder;
        private FileInfo _currentVersionLoc;
        private String _serverVersionLoc;
        /// <summary>
        /// File count and 1-based position shown in TryDownload's progress reports. DoUpdate sets
        /// them to 1 of 1 for the manifest, then to the number of files to fetch.
        /// </summary>
        private int _totalDownloadCount;
        private int _currentDownloadCount;

        /// <summary>
        /// Set true when DoUpdate starts and back to false only when the manifest shows nothing to
        /// fetch, so it stays true after a failed update.
        /// </summary>
        public bool HasUpdates = false;
        public EventHandler UpdateComplete;

        //Avoid caching in goverment sites
        private readonly string badCaching = Guid.NewGuid().ToString("N");

        public IonicDownloader(DirectoryInfo liveFolderLoc, DirectoryInfo tempFolderLoc, FileInfo currentVerLoc, string serverVerLoc)
        {
            _liveFolder = liveFolderLoc;
            _tempFolder = tempFolderLoc;
            _currentVersionLoc = currentVerLoc;
            _serverVersionLoc = serverVerLoc;
        }

        /// <summary>
        /// Every exit, including early returns and exceptions, passes through finally, which
        /// disposes the client and raises UpdateComplete. Callers learn of a failure only through
        /// progress messages.
        /// </summary>
        public async Task DoUpdate(IProgress<DownloadBytesProgress> progressReporter)
        {
            HasUpdates = true;
            TraceLog.Verbose(TAG, "!!!-- DoUpdate");
            var client = new HttpClient();
            // One buffer is shared by all downloads in this run; its size is also the limit below
            // which TryDownload copies a file in one go.
            var size = 4096;
            byte[] dataBuffer = new byte[size];

            try
            {
                this._totalDownloadCount = 1;
                this._currentDownloadCount = 1;

                // The manifest is saved under the file name from its URL. CompareIonicFileVersions
                // reads it from the temp folder under the current version file's name, so the two
                // names must match.
                if (!await TryDownload(_serverVersionLoc, _tempFolder, progressReporter, client, dataBuffer, size))
                {
                    showMessage("Failed to update app...");
                    return;
                }

                showMessage("Checking file version...");

                bool isNewCode;
                List<IonicVersionFile> removables;
                var updatables = CompareIonicFileVersions(out isNewCode, out removables);

                //means we have the latest version, lets launch the app
                if (updatables != null && updatables.Count == 0)
                {
                    showMessage("Starting App...");
                    HasUpdates = false;
                    _tempFolder.Delete(true);
                    return;
                }

                // From here the progress counter shows the position among the files to fetch.
                this._totalDownloadCount = updatables.Count;
                this._currentDownloadCount = 0;
                var noError = false;
                foreach (var file in updatables)
                {
                    ++this._currentDownloadCount;
                    // Temp paths use FileName as given, while the live target below keeps only its
                    // last segment.
                    var saveLocation = new DirectoryInfo(Deslash(_tempFolder + file.LocalPath));
                    var liveTarget = Path.Combine(Deslash(_liveFolder + file.LocalPath), Path.GetFileName(file.FileName));
                    // An entry whose LocalPath or FileName resolves outside the temp or live
                    // folder stops the whole update as a failure rather than being skipped.
                    if (!IsWithinFolder(_tempFolder, Path.Combine(saveLocation.FullName, file.FileName ?? string.Empty))
                        || !IsWithinFolder(_liveFolder, liveTarget))
                    {
                        LogDownload($"{file.Url}; invalid path");
                        noError = false;
                        break;
                    }

                    noError = await TryDownload(file.Url, saveLocation, progressReporter, client, dataBuffer, size, file.FileName);
                    if (noError == false)
                        break;
                }

                // The live folder has not been touched before this point, so a refused or failed
                // download leaves the installed files as they were and only the temp folder is
                // removed.
                if (noError == false)
                {
                    showMessage("Failed to update app...");
                    _tempFolder.Delete(true);
                    return;
                }

                showMessage("Updating local files...");

                //this is any entirely new app being downloaded and we need to delete the current installation
                if (isNewCode == true && _liveFolder.Exists)
                    _liveFolder.Delete(true);

                if (!_liveFolder.Exists)
                    _liveFolder.Create();

                // removables is set only on an incremental update. A file is deleted only if it
                // exists and still lies inside the live folder after path resolution.
                if (removables != null)
                {
                    var pos = 0;
                    var total = removables.Count;
                    foreach (var file in removables)
                    {
                        var name = Path.GetFileName(file.FileName);
                        var newfile = new FileInfo(Path.Combine(Deslash(_liveFolder + file.LocalPath), name));
                        if (newfile.Exists && IsWithinFolder(_liveFolder, newfile.FullName))
                            newfile.Delete();

                        ++pos;
                        showMessage($"Removing old files ({pos} of {total})", name, total, pos);
                    }
                }

                int _pos = 0;
                int _total = 0;
                if (updatables != null) _total = updatables.Count;
                foreach (var file in updatables)
                {
                    //TL;DR
                    //Local folder = _liveFolder + LocalPath = AppFolder == /Path/live + /LocalPath = /Path/live/LocalPath
                    //Temp file path = _tempFolder + LocalPath = /path/temp + /LocalPath = /path/temp/LocalPath + FileName == /Path/temp/LocalPath/FileName
                    var saveFolder = new DirectoryInfo(Path.Combine(Deslash(_liveFolder + file.LocalPath)));
                    var name = Path.GetFileName(file.FileName);
                    var sourceFile = new FileInfo(Path.Combine(Deslash(_tempFolder + file.LocalPath), name));
                    var newfile = new FileInfo(Path.Combine(saveFolder.FullName, name));

                    // The old file is deleted first because FileInfo.MoveTo with one argument
                    // throws when the destination exists.
                    if (newfile.Exists)
                        newfile.Delete();

                    if (!saveFolder.Exists)
                        saveFolder.Create();

                    sourceFile.MoveTo(newfile.FullName);

                    ++_pos;
                    showMessage($"Updating files ({_pos} of {_total})", name, _total, _pos);
                }

                // The manifest is moved last, so if an earlier step throws, the live folder keeps
                // its old manifest and the next run compares against the old versions again.
                var versionName = _currentVersionLoc.Name;
                var newVersionFile = new FileInfo(Path.Combine(_tempFolder.FullName, versionName));
                var oldVersionFile = new FileInfo(Path.Combine(_liveFolder.FullName, versionName));

                if (oldVersionFile.Exists)
                    oldVersionFile.Delete();

                newVersionFile.MoveTo(oldVersionFile.FullName);
                showMessage("Starting App...");
            }
            catch (Exception ex)
            {
                TraceLog.Unexpected(TAG, ex, "DoUpdate");
                AppInfo.AppC.Analytics.SendError<IonicDownloader>(ErrorBuilder.New(ex, false), "DoUpdate");
                showMessage(ex.Message);
            }
            finally
            {
                client.Dispose();
                dataBuffer = null;
                UpdateComplete?.Invoke(this, null);
            }

            // Reports a status message with zero byte counts. The default total of -1 marks a
            // single-step message shown as 1 of 1; otherwise total and pos give the step counter.
            void showMessage(string message, string fileName = null, int total = -1, int pos = -1)
            {
                TraceLog.Verbose(TAG, "!!!-- {0}", message);
                DownloadBytesProgress args;
                if (total == -1)
                    args = new DownloadBytesProgress((fileName ?? string.Empty), 0, 0, message, 1, 1);
                else
                    args = new DownloadBytesProgress((fileName ?? string.Empty), 0, 0, message, total, pos);

                progressReporter?.Report(args);
            }
        }

        /// <summary>
        /// Runs only when the live folder is absent, copying each file listed in sourceLoc's
        /// version.txt into the matching place under the live folder.
        /// </summary>
        public void MoveToLiveIfNotExist(DirectoryInfo sourceLoc)
        {
            if (_liveFolder.Exists)
                return;

            // The file list comes from version.txt, but the manifest copied at the end uses the
            // current version file's name.
            var serverLoc = new FileInfo(Path.Combine(sourceLoc.FullName, "version.txt"));
            var serverVersion = GrabVersionFiles(serverLoc);
            if (serverVersion == null) return; //version file not found
            foreach (var file in serverVersion)
            {
                var name = Path.GetFileName(file.FileName);
                var sourceFile = new FileInfo(Path.Combine(Deslash(sourceLoc + file.LocalPath), name));
                var newfile = new FileInfo(Path.Combine(Deslash(_liveFolder + file.LocalPath), name));

                // Entries resolving outside either folder are skipped without a message.
                if (!IsWithinFolder(sourceLoc, sourceFile.FullName) || !IsWithinFolder(_liveFolder, newfile.FullName))
                    continue;

                if (newfile.Exists)
                    newfile.Delete();

                var saveFolder = new DirectoryInfo(Deslash(_liveFolder + file.LocalPath));
                if (!saveFolder.Exists)
                    saveFolder.Create();

                // A copy error for one file is swallowed and the loop goes on to the next entry.
                try
                {
                    if (sourceFile.Exists)
                    {
                        sourceFile.CopyTo(newfile.FullName);
                        // Clears attributes carried over from the source, such as ReadOnly, so
                        // later updates can delete or overwrite the file.
                        newfile.Attributes = FileAttributes.Normal;
                    }
                }
                catch { }
            }

            var versionName = _currentVersionLoc.Name;
            var newVersionFile = new FileInfo(Path.Combine(sourceLoc.FullName, versionName));
            var oldVersionFile = new FileInfo(Path.Combine(_liveFolder.FullName, versionName));

            if (oldVersionFile.Exists)
                oldVersionFile.Delete();

            // CopyTo throws if sourceLoc holds no file of that name.
            newVersionFile.CopyTo(oldVersionFile.FullName);
        }

        /// <summary>
        /// Resolves both paths and appends a separator to the root, so "/app/live2/a.js" does not
        /// pass for base "/app/live". Paths such as "/app/live/../x" fail because ".." is resolved
        /// first, and the base folder itself passes through the second test. The comparison is
        /// ordinal, so a difference in case fails.
        /// </summary>
        private static bool IsWithinFolder(DirectoryInfo baseFolder, string path)
        {
            var root = Path.GetFullPath(baseFolder.FullName).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.Ordinal)
                || (full.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar) == root;
        }

        /// <summary>
        /// Collapses the double slash left when a folder path is joined to a LocalPath that starts
        /// with a slash, e.g. "/app/temp//js" becomes "/app/temp/js". Replace makes one pass, so
        /// "///" becomes "//".
        /// </summary>
        private static string Deslash(string value)
        {
            if (value.Contains("//"))
                return value.Replace("//", "/");

            return value;
        }

        /// <summary>
        /// Picks one of three outcomes. With no live manifest, every server entry is fetched. With
        /// no Url shared between the manifests, isNewCode is set and every server entry is fetched
        /// into a cleared live folder. Otherwise the result is newer shared entries plus new ones,
        /// with dropped entries returned in removables.
        /// </summary>
        private List<IonicVersionFile> CompareIonicFileVersions(out bool isNewCode, out List<IonicVersionFile> removables)
        {
            isNewCode = false;
            removables = null;
            var name = _currentVersionLoc.Name;
            var localVerionLoc = new FileInfo(Path.Combine(_liveFolder.FullName, name));
            List<IonicVersionFile> localVerion = GrabVersionFiles(localVerionLoc);

            var newVersionLoc = new FileInfo(Path.Combine(_tempFolder.FullName, name));

            var serverVersion = GrabVersionFiles(newVersionLoc);
            var updatables = new List<IonicVersionFile>();
            var newFileList = new List<IonicVersionFile>();
            var existingList = new List<IonicVersionFile>();

            //detected new app, no local version present
            if (localVerion == null)
            {
                // Nothing is deleted here, as isNewCode stays false and removables null. If the
                // server manifest is missing too, null is returned.
                updatables = serverVersion;
                return updatables;
            }

            // New and shared entries are told apart by exact Url equality.
            newFileList = serverVersion.Where(file => !localVerion.Any(f => f.Url == file.Url)).ToList();
            existingList = serverVersion.Where(file => localVerion.Any(f => f.Url == file.Url)).ToList();

            //update is an incramental update where we can simply server new files
            if (existingList != null && existingList.Any())
            {
                // Only entries present in both manifests can be added by this loop; local entries
                // with no server match are passed over.
                foreach (var local in localVerion)
                {
                    var url = local.Url;
                    if (url.IndexOf("?") != -1)
                        url = url.Substring(0, url.IndexOf('?'));

                    var file = serverVersion.Find(f => f.Url.Contains(url) || f.Url == url);
                    if (file == null)
                        continue;
                    // System.Version compares part by part as numbers, so 1.10.0 is newer than
                    // 1.2.0. A version string it cannot parse throws, and DoUpdate's catch reports
                    // it.
                    var serverV = new System.Version(file.Version);
                    var localV = new System.Version(local.Version);

                    var compare = serverV.CompareTo(localV);

                    if (compare > 0)
                        updatables.Add(file);
                }
            }
            else //new build means we have to delete everything first then add new files
            {
                isNewCode = true;
                return serverVersion;
            }

            // Local entries whose exact Url is missing from the server manifest are deleted later.
            // New files are appended after the changed ones.
            removables = localVerion.Where(file => !serverVersion.Any(f => f.Url == file.Url)).ToList();
            updatables.AddRange(newFileList);
            return updatables;
        }

        /// <summary>
        /// Returns null when the file does not exist, otherwise one entry per Items element
        /// anywhere in the document. XmlResolver is null, so external DTDs and entities are not
        /// fetched. An Items element missing one of the four children throws a
        /// NullReferenceException. MimeType is never filled.
        /// </summary>
        private List<IonicVersionFile> GrabVersionFiles(FileInfo path)
        {
            if (!path.Exists) return null;

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(path.FullName);
            XmlNodeList nodes = doc.SelectNodes("//Items");
            var versionFiles = new List<IonicVersionFile>();
            foreach (XmlNode node in nodes)
            {
                var file = node.SelectSingleNode("FileName").InnerText;
                var local = node.SelectSingleNode("LocalPath").InnerText;
                var url = node.SelectSingleNode("Url").InnerText;
                var ver = node.SelectSingleNode("Version").InnerText;

                versionFiles.Add(new IonicVersionFile
                {
                    FileName = file,
                    LocalPath = local,
                    Url = url,
                    Version = ver
                });
            }
            return versionFiles;
        }

        /// <summary>
        /// Returns false for a non-success status and true otherwise. Exceptions are logged, sent
        /// to analytics and thrown again to DoUpdate.
        /// </summary>
        private async Task<bool> TryDownload(string fileUrl, DirectoryInfo saveLocation
            , IProgress<DownloadBytesProgress> progressReporter
            , HttpClient client
            , byte[] dataBuffer
            , int size
            , string saveAs = "")
        {
            // Without a reporter, progress calls go to a lambda that does nothing, so the code
            // below needs no null checks.
            var report = progressReporter == null
                ? new Action<string, int, int>((name, receive, total) => { })
                : new Action<string, int, int>((displayName, received, total) =>
                {
                    var args = new DownloadBytesProgress(displayName, received, total, "", this._totalDownloadCount, this._currentDownloadCount);
                    progressReporter.Report(args);
                });

            try
            {
                var receivedBytes = 0;
                // The same Guid is used for every file in one run, since the field is set once per
                // instance.
                var uri = new Uri(fileUrl + "?v=" + badCaching);
                var fileName = Path.GetFileName(uri.LocalPath);
                // Names over 12 characters are cut for display, e.g. "application.bundle.js" shows
                // as "application....".
                string displayName = (fileName.Length > 12 ? fileName.Substring(0, 12) + "..." : fileName);
                using var response = await client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead)
                        .ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    LogDownload($"{fileUrl}; {response.StatusCode}");
                    return false;
                }

                // A success status other than 200, such as 204, counts as done without writing a
                // file.
                if (response.StatusCode != HttpStatusCode.OK) return true;
                // A missing Content-Length gives 0, which takes the single-copy path and reports 0
                // of 0.
                var totalBytes = (int)(response.Content.Headers.ContentLength ?? 0);
                
                if(!string.IsNullOrWhiteSpace(saveAs))
                    fileName = saveAs;

                using (var src = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                using (var dest = GetFileStream(fileName, saveLocation))
                {
                    // Small files are copied in one call with one report. Larger ones go in
                    // buffer-sized chunks with a running total, e.g. 10000 bytes reports at 4096,
                    // 8192 and 10000.
                    if (totalBytes <= size)
                    {
                        await src.CopyToAsync(dest);
                        report(displayName, totalBytes, totalBytes);
                    }
                    else
                    {
                        var bytesRead = 0;
                        while ((bytesRead = await src.ReadAsync(dataBuffer, 0, size).ConfigureAwait(false)) > 0)
                        {
                            await dest.WriteAsync(dataBuffer, 0, bytesRead).ConfigureAwait(false);
                            report(displayName, receivedBytes += bytesRead, totalBytes);
                        }
                    }
                    await dest.FlushAsync().ConfigureAwait(false);
                    dest.Close();
                    src.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                TraceLog.Unexpected(TAG, ex, "TryDownload");
                AppInfo.AppC.Analytics.SendError<IonicDownloader>(ErrorBuilder.New(ex, true), "TryDownload");
                throw ex;
            }
        }

        /// <summary>
        /// Creates the folder if needed and replaces any existing file at that path with a new,
        /// empty one.
        /// </summary>
        private FileStream GetFileStream(string fileName, DirectoryInfo saveLocation)
        {
            var newPath = Path.Combine(saveLocation.FullName, fileName);
            if (!saveLocation.Exists)
            {
                saveLocation.Create();
            }

            var data = new FileInfo(newPath);
            if (data.Exists)
            {
                data.Delete();
            }
            return new FileStream(newPath, FileMode.Create, FileAccess.Write);
        }

        /// <summary>
        /// Writes e.g. "!!!-- [TryDownload]: &lt;url&gt;; NotFound", or the bare tag when no
        /// message is given.
        /// </summary>
        internal static void LogDownload(string message = null)
        {
            TraceLog.Verbose(TAG, $"!!!-- [TryDownload]{(message == null ? string.Empty : ": " + message)}");
        }
    }

    /// <summary>
    /// One manifest entry: LocalPath is a folder relative to the app root and FileName the file
    /// inside it. Version must parse as System.Version when entries are compared.
    /// </summary>
    public class IonicVersionFile
    {
        public string FileName { get; set; }
        public string Url { get; set; }
        public string LocalPath { get; set; }
        public string Version { get; set; }
        public string MimeType { get; set; }
    }
}
