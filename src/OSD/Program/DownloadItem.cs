/*
 * Tracks one queued URL through a download's life and hands the transfer itself to a Download
 * object supplied by whichever registered plugin accepts the URL. doDownload asks the plugins for
 * a download, subscribes four handlers to it and starts it. Those handlers turn the plugin's
 * DownloadStatus values into DownloadItemStatus, update the status text and re-raise the events
 * with the item as sender. Completion or failure releases the download again. Tick is meant to be
 * called on a fixed period so the waiting countdown and the transfer speed stay current, and the
 * event-args classes carry the status and text that StatusChanged reports.
 */
using System;
using System.Text;
using System.IO;
using OSD.PluginBase;

namespace OSD.Program
{
    /// <summary>
    /// Payload for StatusChanged, capturing the item's status and text at the moment the event was
    /// raised.
    /// </summary>
    public class DownloadItemStatusChangedEventArgs : EventArgs
    {
        private readonly DownloadItemStatus status;
        private readonly string statusText;

        public DownloadItemStatusChangedEventArgs(DownloadItemStatus status, string statusText)
        {
            this.status = status;
            this.statusText = statusText;
        }

        public DownloadItemStatus Status
        {
            get { return status; }
        }

        public string StatusText
        {
            get { return statusText; }
        }
    }

    /// <summary>
    /// Adds a suggested waiting value to a status change; nothing in this file creates or reads it.
    /// </summary>
    public class TimeoutDownloadItemStatusChangedEventArgs : DownloadItemStatusChangedEventArgs
    {

        private readonly int suggestedWaiting;

        public TimeoutDownloadItemStatusChangedEventArgs(DownloadItemStatus status, string statusText, int suggestedWaiting):base(status, statusText)
        {
            this.suggestedWaiting = suggestedWaiting;
        }

        public int SuggestedWaiting
        {
            get { return suggestedWaiting; }
        }
    }

    public class DownloadItem : IDisposable
    {
        /// <summary>
        /// Also serves as the item's identity, because Equals and GetHashCode compare only this
        /// field.
        /// </summary>
        private string url;
        private DownloadItemStatus status;
        private string statusText = "";
        /// <summary>
        /// Countdown that StatusText shows and Tick lowers by one per call; zero means no countdown
        /// is shown.
        /// </summary>
        private int timeToGo = 0;
        private string password = "";
        private string newFilename = "";
        private string description = "";
        /// <summary>
        /// Download position at the previous Tick, kept so the next Tick can take the difference.
        /// </summary>
        private long lastPosition = 0;
        private long transferSpeed = 0;
        private Download download = null;

        public DownloadItem(string url, DownloadItemStatus status)
        {
            this.url = url;
            this.status = status;
        }

        /// <summary>
        /// New items start Queued.
        /// </summary>
        public DownloadItem(string url):this(url, DownloadItemStatus.Queued)
        {
        }

        #region Properties

        public string Url
        {
            get { return url; }
            set 
            {
                // Assigning the same URL does nothing, so a running download is not restarted
                // needlessly.
                if (url == value)
                    return;

                url = value;

                // Idle items such as Queued, Failed or Downloaded simply go back to Queued. A
                // paused item keeps its state and picks up the new URL only when it is started
                // again.
                if (status != DownloadItemStatus.Paused && status != DownloadItemStatus.Downloading)
                {
                    this.ResetStatus();
                }
                else
                {
                    // A running transfer is restarted against the new URL, and doDownload also
                    // resets the status.
                    if (status == DownloadItemStatus.Downloading)
                    {
                        // uvolnit prechozi download a stopnout dalsi
                        doDownload();
                    }
                    else
                    {
                        // nezpustit
                    }
                }
            }
        }

        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        public string NewFilename
        {
            get { return newFilename; }
            set { newFilename = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }


        public Download Download
        {
            get { return download; }
        }

        public bool Deleted
        {
            get
            {
                return status == DownloadItemStatus.Deleted;
            }
        }

        public bool Paused
        {
            get
            {
                return status == DownloadItemStatus.Paused;
            }
            set
            {
                // Pausing and unpausing both throw away the current transfer. Setting false only
                // marks the item Queued and does not restart anything.
                if (download != null)
                {
                    download.Dispose();
                    download = null;
                }

                status = value?DownloadItemStatus.Paused:DownloadItemStatus.Queued;

                // The event reports empty text, but the stored statusText field is left as it was.
                if (StatusChanged != null)
                    StatusChanged(this, new DownloadItemStatusChangedEventArgs(status, string.Empty));
            }
        }

        public bool Downloaded
        {
            get
            {
                return status == DownloadItemStatus.Downloaded;
            }
        }

        public DownloadItemStatus Status
        {
            get 
            { 
                return status; 
            }
        }

        public string StatusText
        {
            get
            {
                // For example, with statusText "Error" and timeToGo 5 this returns "Error"
                // followed by the waiting phrase and 5. With empty text only the waiting phrase
                // and 5 are returned.
                if (timeToGo > 0)
                {
                    if (statusText.Length > 0)
                        return string.Format("{0} Čekám {1} s...", statusText, timeToGo);
                    else
                        return string.Format("Čekám {0} s...", timeToGo);
                }
                else
                {
                    return statusText;
                }
            }
        }

        public int TimeToGo
        {
            get 
            { 
                return timeToGo; 
            }

            set
            {
                timeToGo = value;
            }
        }

        /// <summary>
        /// Gets download transfer speed for one second
        /// </summary>
        public long TransferSpeed
        {
            get
            {
                return transferSpeed;
            }
        }

        #endregion

        /// <summary>
        /// returns this item to 'Not attempted' state, so it will
        /// retry downloading. It is called when user wants to retry
        /// some item from a list.
        /// </summary>
        public void ResetStatus()
        {
            // Clearing the countdown is needed, otherwise StatusText would keep adding the waiting
            // suffix after a retry.
            timeToGo = 0;
            status = DownloadItemStatus.Queued;
            statusText = "";

            if (StatusChanged != null)
                StatusChanged(this, new DownloadItemStatusChangedEventArgs(status, statusText));

        }

        /// <summary>
        /// Raises no event. Only a timeout wait moves the item to Waiting; otherwise the status
        /// stays and only the countdown starts.
        /// </summary>
        public void Wait(int delay, bool timeoutWaiting)
        {
            timeToGo = delay;

            if (timeoutWaiting)
                status = DownloadItemStatus.Waiting;
        }

        /// <summary>
        /// Releases the current download of the DownloadItem instance.
        /// </summary>
        public void Dispose()
        {
            this.DestroyDownload();
        }

        public event EventHandler StatusChanged;
        public event EventHandler DownloadStatusChanged;
        public event EventHandler PositionChanged;
        public event EventHandler DownloadComplete;
        public event EventHandler DownloadFailed;

        #region Public methods


        /// <summary>
        /// Saves summary about download into a text file.
        /// </summary>
        /// <param name="filename"></param>
        public void SaveSummary(string filename)
        {
            // The summary goes to filename plus ".txt" and overwrites any earlier summary. The
            // stored file name is written without its directory.
            using (StreamWriter sw = new StreamWriter(filename + ".txt", false, Encoding.Default))
            {
                sw.WriteLine("Odkaz: {0}", url);
                sw.WriteLine("Jméno souboru: {0}", Path.GetFileName(filename));

                // The password and description lines are written only when they are non-empty.
                if (password.Length > 0)
                    sw.WriteLine("Heslo: {0}", password);

                if (description.Length > 0)
                {
                    sw.WriteLine("Popis:");
                    sw.WriteLine(description);
                }
            }
        }


        public DownloadItem doDownload()
        {
            // Every plugin is asked in turn. Each one that accepts the URL replaces the download
            // started before it, so the last matching plugin's download is the one kept. If no
            // plugin matches, nothing changes.
            Plugins plugins = Plugins.GetInstance();

            foreach (DownloadPlugin p in plugins)
            {
                if (p.IsSuitableUrl(url))
                {
                    // destroy previous download
                    this.DestroyDownload();
                    this.ResetStatus();
                    
                    // start new download
                    this.download = p.GetDownloadForUrl(url);

                    // The handlers must be attached before Start so no event raised during
                    // start-up is missed. DestroyDownload removes this same set.
                    download.DownloadFailed += OnDowloadFailed; 
                    download.DownloadComplete += OnDownloadComplete; 
                    download.PositionChanged += OnPositionChanged; 
                    download.StatusChanged += OnDownloadStatusChanged;

                    download.Start();
                }
            }
            // Returns the item itself so the call can be chained.
            return this;

        }

        /// <summary>
        /// Destroys download from a DownloadItem to make file accessible
        /// from other processes
        /// </summary>
        public void DestroyDownload()
        {
            if (download != null)
            {
                // Unsubscribing first stops a disposed download from calling back into this item.
                download.DownloadFailed -= OnDowloadFailed;
                download.DownloadComplete -= OnDownloadComplete;
                download.PositionChanged -= OnPositionChanged;
                download.StatusChanged -= OnDownloadStatusChanged;

                download.Dispose();
                download = null;
            }
        }

        #endregion

        #region Event handlers

        private void OnDowloadFailed(object sender, EventArgs e)
        {
            DownloadFailedEventArgs args = (DownloadFailedEventArgs)e;

            // A server error is treated as a temporary condition and the item is marked Waiting so
            // it can be retried; any other failure is final.
            if (args.Status == DownloadStatus.TransferFailedDueToServerError)
                status = DownloadItemStatus.Waiting;
            else
                status = DownloadItemStatus.Failed;

            statusText = args.StatusText;

            // The StatusText property is passed rather than the field, so an active countdown
            // appears in the reported text.
            if (StatusChanged != null)
                StatusChanged(this, new DownloadItemStatusChangedEventArgs(status, StatusText));


            if (DownloadFailed != null)
                DownloadFailed(this, e);

            // The download is released only after both events have fired, so subscribers can still
            // read Download while handling them.
            DestroyDownload();
        }

        private void OnDownloadComplete(object sender, EventArgs e)
        {
            status = DownloadItemStatus.Downloaded;
            statusText = string.Empty;

            if (StatusChanged != null)
                StatusChanged(this, new DownloadItemStatusChangedEventArgs(status, StatusText));

            if (DownloadComplete != null)
                DownloadComplete(this, e);

            DestroyDownload();
        }

        private void OnPositionChanged(object sender, EventArgs e)
        {
            if (PositionChanged != null)
                PositionChanged(this, e);
        }

        private void OnDownloadStatusChanged(object sender, EventArgs e)
        {
            if (DownloadStatusChanged != null)
                DownloadStatusChanged(this, e);
            
            DownloadStatusChangedEventArgs args = (DownloadStatusChangedEventArgs)e;

            // Only these three plugin states change the item's status; other states are forwarded
            // through DownloadStatusChanged alone.
            switch (args.Status)
            {
                case DownloadStatus.RequestingPage:
                case DownloadStatus.Downloading:
                case DownloadStatus.CheckingMD5:
                    status = DownloadItemStatus.Downloading;
                    statusText = args.StatusText;

                    if (StatusChanged != null)
                        StatusChanged(this, new DownloadItemStatusChangedEventArgs(status, statusText));
                    break;
            }
        }

        #endregion

        public override bool Equals(object obj)
        {
            // Two items are equal when their URLs are equal, whatever their status.
            if (obj is DownloadItem)
            {
                if (this.Url.Equals(((DownloadItem)obj).Url))
                    return true;
            }

            return false;
        }

        public override int GetHashCode()
        {
            return this.Url.GetHashCode();
        }

        /// <summary>
        /// If called once per second, the difference in position gives bytes per second. For
        /// example, a position of 5000 after a previous 3000 gives a TransferSpeed of 2000.
        /// </summary>
        public void Tick()
        {
            if (this.timeToGo > 0)
                this.timeToGo--;

            if (download != null && download.Status == DownloadStatus.Downloading)
            {
                long position = download.Position;
                this.transferSpeed = position - this.lastPosition;
                this.lastPosition = position;
            }
            else
            {
                // The speed reads zero while there is no active transfer, but lastPosition keeps
                // its old value.
                this.transferSpeed = 0;
            }
        }
    }
}
