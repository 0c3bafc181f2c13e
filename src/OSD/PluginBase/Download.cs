using System;
using System.Threading;

namespace OSD.PluginBase
{
    /// <summary>
    /// One download of a plugin. Start runs DownloadThread on its own thread, which reports
    /// through the events.
    /// </summary>
    public abstract class Download : IDisposable
    {
        private readonly String url;
        private readonly DownloadPlugin parrent;
        private Thread thread;
        protected WebDownload wd = new WebDownload();

        protected Download(String url, DownloadPlugin parrent)
        {
            this.url = url;
            this.parrent = parrent;
        }

        public String Url
        {
            get { return url; }
        }

        public DownloadPlugin Parrent
        {
            get { return parrent; }
        }

        public abstract DownloadStatus Status { get; }
        public abstract String StatusText { get; }
        public abstract long Size { get; }
        public abstract long Position { get; }
        public abstract int WaitTime { get; }

        protected abstract void ClearResources();
        protected abstract void DownloadThread();

        public event EventHandler StatusChanged;
        public event EventHandler PositionChanged;
        public event EventHandler DownloadComplete;
        public event EventHandler DownloadFailed;

        protected void OnStatusChanged(DownloadStatusChangedEventArgs e)
        {
            if (StatusChanged != null)
                StatusChanged(this, e);
        }

        protected void OnPositionChanged(PositionChangedEventArgs e)
        {
            if (PositionChanged != null)
                PositionChanged(this, e);
        }

        protected void OnDownloadComplete(DownloadCompleteEventArgs e)
        {
            if (DownloadComplete != null)
                DownloadComplete(this, e);
        }

        protected void OnDownloadFailed(DownloadFailedEventArgs e)
        {
            if (DownloadFailed != null)
                DownloadFailed(this, e);
        }

        /// <summary>
        /// Runs DownloadThread on a background STA thread, so that it can show a dialog.
        /// </summary>
        public void Start()
        {
            thread = new Thread(DownloadThread);
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Stops the thread, unless called from it (from the download's own events), then clears
        /// the resources.
        /// </summary>
        public void Dispose()
        {
            if (thread != null && thread != Thread.CurrentThread && thread.IsAlive)
            {
                thread.Abort();
                thread.Join();
            }
            wd.Clear();
            ClearResources();
        }
    }
}
