/*
 * Implements a download handler for one file-hosting site. The plugin class accepts URLs that
 * match the site's link pattern and creates one download object per URL. The download's worker
 * method rewrites alternate domains to a single host, fetches the page and pulls out the direct
 * link and file name with a regex. It then saves the file into the configured destination folder.
 * Status, status text, position and size are kept in fields that the worker updates and the
 * read-only properties expose, and each change is announced through the base class's events; every
 * failure sets an error status, raises the failure event and returns early.
 */
using System;
using System.Text.RegularExpressions;
using OSD.PluginBase;
using System.IO;

namespace OSD.Plugins.UlozTo
{
    class UlozToDownload : Download
    {
        /// <summary>
        /// Nothing assigns this beyond its initializer, so WaitTime always reports 0.
        /// </summary>
        private readonly int waitTime = 0;
        /// <summary>
        /// Position and size change only inside the progress callback of DownloadThread and stay 0
        /// until the first progress event.
        /// </summary>
        private long position = 0;
        private long size = 0;
        private DownloadStatus status = DownloadStatus.Stopped;
        private string statusText = "";

        public UlozToDownload(string url, OSD.PluginBase.DownloadPlugin parrent)
            : base(url, parrent)
        {
        }

        public override DownloadStatus Status
        {
            get { return status; }
        }

        public override string StatusText
        {
            get { return statusText; }
        }

        public override long Size
        {
            get { return size; }
        }

        public override long Position
        {
            get { return position; }
        }

        public override int WaitTime
        {
            get { return waitTime; }
        }

        protected override void ClearResources()
        {
            //No resources
        }

        protected override void DownloadThread()
        {
            // Each run starts by resetting the status and announcing it, so listeners see a fresh
            // status even if an earlier run ended in an error.
            status = DownloadStatus.Stopped;
            statusText = "Připojuji se...";
            OnStatusChanged(new DownloadStatusChangedEventArgs(status, statusText));

            string site = base.Url;
            site = Util.RegexReplace("(http://)?(www\\.)?(ulozto\\.sk|ulozto\\.net)/", site, "http://uloz.to/");

            string html;

            try
            {
                wd.Clear();
                wd.Url = site;
                wd.Method = MethodType.Get;
                wd.Send();

                html = wd.ResponseText;
            }
            catch (Exception ex)
            {
                status = DownloadStatus.Error;
                statusText = "Připojení se nezdařilo.";
                OnDownloadFailed(new DownloadFailedEventArgs(status, statusText, ex.Message));
                return;
            }

            // An empty page is handled like a page without the link, and the status text is also
            // passed as the failure detail because there is no exception message.
            if (html.Length == 0)
            {
                status = DownloadStatus.Error;
                statusText = "Odkaz nenalezen.";
                OnDownloadFailed(new DownloadFailedEventArgs(status, statusText, statusText));
                return;
            }

            GroupCollection g;
            if (!Util.RegexMatch("<a href=\"(?<url>http://dlg.uloz.to/[^/]+/\\d+/(?<filename>[^\"]+))\">", html, out g))
            {
                status = DownloadStatus.Error;
                statusText = "Odkaz nenalezen.";
                OnDownloadFailed(new DownloadFailedEventArgs(status, statusText, statusText));
                return;
            }

            string stiahnutieLink = g["url"].Value;
            // GetFileName drops any directory part of the captured name, so "x/y.txt" becomes
            // "y.txt"; empty, "." and ".." are rejected because combined with the destination they
            // would not name a file inside it.
            string fileName = Path.GetFileName(g["filename"].Value);
            if (string.IsNullOrEmpty(fileName) || fileName == "." || fileName == "..")
            {
                status = DownloadStatus.Error;
                statusText = "Odkaz nenalezen.";
                OnDownloadFailed(new DownloadFailedEventArgs(status, statusText, statusText));
                return;
            }
            // "c:\" is the fallback value given in case the destination setting is absent.
            string fileSavePath = Path.Combine(Parrent.Settings.getString("osd/settings/destination_path", "c:\\"), fileName);

            try
            {
                wd.Clear();
                wd.Url = stiahnutieLink;
                wd.Method = MethodType.Get;

                if (File.Exists(fileSavePath))
                {
                    // The length of a file already at the target path is set as AddRange before
                    // sending, e.g. a 1048576-byte file gives AddRange 1048576.
                    wd.AddRange = new FileInfo(fileSavePath).Length;
                }

                wd.Send();

                status = DownloadStatus.Downloading;
                statusText = "Stahuji...";
                OnStatusChanged(new DownloadStatusChangedEventArgs(status, statusText));

                wd.SaveToFile(fileSavePath, delegate(object sender, SaveToFileProgressChangedEventArgs e)
                                                {
                                                    // The callback copies the received and total byte
                                                    // counts into the fields before raising
                                                    // PositionChanged, so the Position and Size
                                                    // properties agree with the last event.
                                                    position = e.BytesReceived;
                                                    size = e.TotalBytesToReceive;
                                                    OnPositionChanged(new PositionChangedEventArgs(position, size));
                                                });

                // Finished is set only after SaveToFile returns without throwing, and the status
                // change is raised before the completion event.
                status = DownloadStatus.Finished;
                statusText = "";
                OnStatusChanged(new DownloadStatusChangedEventArgs(status, statusText));

                // Notify, that is finished...
                OnDownloadComplete(new DownloadCompleteEventArgs(Url, fileSavePath));
            }
            catch (Exception ex)
            {
                status = DownloadStatus.Downloading | DownloadStatus.Error;
                statusText = "Stahování se nezdařilo.";
                OnDownloadFailed(new DownloadFailedEventArgs(status, statusText, ex.Message));
                return;
            }
        }
    }
    public class DownloadPlugin : OSD.PluginBase.DownloadPlugin
    {
        public DownloadPlugin(Settings settings) : base(settings)
        {
        }

        public override bool HasPremiumAccount
        {
            get
            {
                return false;
            }
        }

        public override string Name
        {
            get
            {
 	            return "Uloz.to";
            }
        }

        public override string Author
        {
            get
            {
 	            return "Sample Developer";
            }
        }

        public override string AuthorEMail
        {
            get
            {
 	            return "developer@mail.example";
            }
        }

        public override string PluginWeb
        {
            get
            {
 	            return "http://plugins.example";
            }
        }

        public override bool HasSettingDialog
        {
            get
            {
                return false;
            }
        }
        
        public override bool IsSuitableUrl(string url)
        {
            // The path needs a numeric segment followed by at least one more character, so
            // "uloz.to/123/a" matches but "uloz.to/abc" does not.
            return OSD.PluginBase.Util.RegexMatch("(http://)?(www\\.)?(uloz\\.to|ulozto\\.sk|ulozto\\.net)/\\d+/.+", url);
        }
        public override Download GetDownloadForUrl(string url)
        {
            // URLs that fail the match give null rather than an exception, so callers must check
            // the result.
            return IsSuitableUrl(url) ? new UlozToDownload(url, this) : null;
        }

    }
}
