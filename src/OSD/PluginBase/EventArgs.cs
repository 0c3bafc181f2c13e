/*
 * Event data that a download passes to its listeners: status changes, a wait, a failure, a
 * finished file and progress, plus the delegate for save progress. The wait and failure arguments
 * extend the status-change arguments, so a handler that receives a status change can test for the
 * subtype to read the extra wait or message. Each value is set in the constructor and only read
 * afterwards.
 */
using System;

namespace OSD.PluginBase
{
    public class DownloadStatusChangedEventArgs : EventArgs
    {
        private readonly DownloadStatus status;
        private readonly String statusText;

        public DownloadStatusChangedEventArgs(DownloadStatus status, String statusText)
        {
            this.status = status;
            this.statusText = statusText;
        }

        public DownloadStatus Status
        {
            get { return status; }
        }

        public String StatusText
        {
            get { return statusText; }
        }
    }

    /// <summary>
    /// The plugin waits the given number of seconds before it goes on.
    /// </summary>
    public class WaitingStatusChangeEventArgs : DownloadStatusChangedEventArgs
    {
        /// <summary>
        /// Seconds to wait, stored as given; the main window passes it on to the item's Wait
        /// method.
        /// </summary>
        private readonly int wait;

        public WaitingStatusChangeEventArgs(DownloadStatus status, String statusText, int wait) : base(status, statusText)
        {
            this.wait = wait;
        }

        public int Wait
        {
            get { return wait; }
        }
    }

    public class DownloadFailedEventArgs : DownloadStatusChangedEventArgs
    {
        private readonly String message;

        /// <summary>
        /// Keeps the base status and status text as well, so a failure can also be read as a status
        /// change.
        /// </summary>
        public DownloadFailedEventArgs(DownloadStatus status, String statusText, String message) : base(status, statusText)
        {
            this.message = message;
        }

        public String Message
        {
            get { return message; }
        }
    }

    public class DownloadCompleteEventArgs : EventArgs
    {
        private readonly String url;
        private readonly String fileName;

        public DownloadCompleteEventArgs(String url, String fileName)
        {
            this.url = url;
            this.fileName = fileName;
        }

        public String Url
        {
            get { return url; }
        }

        public String FileName
        {
            get { return fileName; }
        }
    }

    public class PositionChangedEventArgs : EventArgs
    {
        private readonly long position;
        private readonly long size;

        /// <summary>
        /// Both values are byte counts, so a listener can derive a fraction: a position of 500 with
        /// a size of 2000 is 25%.
        /// </summary>
        public PositionChangedEventArgs(long position, long size)
        {
            this.position = position;
            this.size = size;
        }

        public long Position
        {
            get { return position; }
        }

        public long Size
        {
            get { return size; }
        }
    }

    public class SaveToFileProgressChangedEventArgs : EventArgs
    {
        private readonly long bytesReceived;
        private readonly long totalBytesToReceive;

        /// <summary>
        /// WebDownload.SaveToFile builds one of these after each buffer it writes. On a resumed
        /// transfer both counts include the offset: resuming at 1000 with 3000 bytes sent reports
        /// 1000 plus the bytes read so far, out of 4000.
        /// </summary>
        public SaveToFileProgressChangedEventArgs(long bytesReceived, long totalBytesToReceive)
        {
            this.bytesReceived = bytesReceived;
            this.totalBytesToReceive = totalBytesToReceive;
        }

        /// <summary>
        /// Bytes in the file so far, a resumed part included.
        /// </summary>
        public long BytesReceived
        {
            get { return bytesReceived; }
        }

        public long TotalBytesToReceive
        {
            get { return totalBytesToReceive; }
        }
    }

    /// <summary>
    /// SaveToFile calls this once for each chunk, on the thread that reads the response.
    /// </summary>
    public delegate void SaveToFileProgressChangedEventHandler(object sender, SaveToFileProgressChangedEventArgs e);
}
