/*
 * Downloads files into local storage and opens stored images, keeping a database row per saved
 * file with its location, source URL and type. DownloadFile skips the download when the row for
 * the target location already holds the same URL. It writes or replaces that row only after a
 * successful download; OpenImage looks a row up and decodes its file as a bitmap.
 */
using Android.Graphics;
using AlriRo.TelmeZa;
using AlriRo.TelmeZa.Tables;
using System;
using System.IO;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;

namespace AlriRo
{
    public class FileManagerUtility
    {
        private const string TAG = "FileManagerUtility";

        private TelmeZaUnitOfWork work;
        public FileManagerUtility()
        {
            // The parameterless constructor opens its own unit of work on the default database
            // path; the other constructor shares one supplied by the caller.
            work = new TelmeZaUnitOfWork();
        }
        public FileManagerUtility(TelmeZaUnitOfWork dbAccess)
        {
            work = dbAccess;
        }

        /// <summary>
        /// Download file from external URL and save it to Cache
        /// </summary>
        /// <param name="url"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public async Task DownloadFile(string url, string filePath,  FileType type)
        {
            try
            {
                // The enum member's name becomes the file name inside filePath, so each type gets
                // one file per folder; the folder must already exist, or FileStream throws and the
                // catch below logs it.
                filePath = Path.Combine(filePath,  type.ToString());

                //check if file it's already downloaded.
                var currentfile = work.FileManager.Get(f => f.FileLoc == filePath);

                if (currentfile != null && currentfile.FileUrl == url)
                {
                    return;
                }

                using HttpClient client = new HttpClient();

                // ResponseHeadersRead returns once the headers arrive, so the body streams
                // straight to disk rather than being buffered; any status other than 200 leaves
                // both file and row untouched.
                using (HttpResponseMessage response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        using (FileStream dest = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                        {
                            await response.Content.CopyToAsync(dest).ConfigureAwait(false);
                        }
                    }
                    else
                        return;
                }
            }
            catch(Exception e)
            {
                TraceLog.Unexpected(TAG, e, nameof(DownloadFile));
                return;
            }

            // Reached only after a 200 response has been written; the new object is passed without
            // a DbId, so FileManagerSvc replaces any row with the same FileLoc rather than adding
            // a second one.
            work.FileManager.InsertOrReplace(new FileManager
            {
                FileUrl = url,
                FileLoc = filePath,
                Type =  type
            });
        }

        /// <summary>
        /// Open an Ipage image from local.
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public Bitmap OpenImage(Expression<Func<FileManager,bool>> file)
        {
            var fileManager = work.FileManager.Get(file);
            // When no row matches, a null path is passed to DecodeFile.
            return BitmapFactory.DecodeFile(fileManager?.FileLoc);
        }

    }

}
