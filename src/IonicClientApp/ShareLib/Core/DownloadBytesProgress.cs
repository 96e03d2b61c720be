/*
 * Holds a read-only progress snapshot for one download step: the byte counts for the current file,
 * its position among all files and a status message.
 */
namespace IonicClientApp.ShareLib.Core
{
    public class DownloadBytesProgress
    {
        public DownloadBytesProgress(string fileName, int bytesReceived, int totalBytes, string message = "", int totalDownloadCount = 1, int currentDownloadPos=1)
        {
            this.Filename = fileName;
            this.BytesReceived = bytesReceived;
            this.TotalBytes = totalBytes;
            this.Message = message;
            this.TotalDownloadCount = totalDownloadCount;
            this.CurrentDownloadPos = currentDownloadPos;
        }

        public int TotalBytes { get; private set; }
        public int BytesReceived { get; private set; }
        public int TotalDownloadCount { get; private set; }
        public int CurrentDownloadPos { get; private set; }

        /// <summary>
        /// A fraction from 0 to 1, not a percentage, e.g. 2048 of 4096 gives 0.5. With TotalBytes 0
        /// the float division gives NaN or Infinity instead of throwing.
        /// </summary>
        public float PercentComplete { get { return (float)BytesReceived / TotalBytes; } }
        public string Filename { get; private set; }
        public string Message { get; private set; }
        /// <summary>
        /// Also true for status-only reports, where both counts are 0.
        /// </summary>
        public bool IsFinished { get { return BytesReceived == TotalBytes; } }
    }
}
