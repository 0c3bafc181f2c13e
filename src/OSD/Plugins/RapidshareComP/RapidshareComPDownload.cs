/*
 * Downloads one premium Rapidshare file and reports its progress through the base class events. It
 * reads the stored "user" login string and sends it as a cookie. It takes the target file name
 * from the URL and saves into the configured destination folder. An existing file of the same name
 * sets a range start. An HTML reply or no reply is treated as an error page.
 */
using System;
using System.Text.RegularExpressions;
using OSD.PluginBase;
using System.Net;
using System.IO;
using System.Windows.Forms;

namespace OSD.Plugins.RapidshareComP
{
    class RapidshareComPDownload : Download
    {
        /// <summary>
        /// Position and size are updated by the save progress callback, so the Position and Size
        /// properties show the latest values reported.
        /// </summary>
        private long position = 0;
        private long size = 0;
        /// <summary>
        /// Status and statusText are always set together before each event is raised, so the
        /// properties match what listeners were just told.
        /// </summary>
        private DownloadStatus status = DownloadStatus.ConnectingTo;
        private string statusText = "";


        public RapidshareComPDownload(string url, DownloadPlugin parrent) : base(url, parrent)  { }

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
            // Reports no wait time before the transfer starts.
            get { return 0; }
        }

        protected override void ClearResources()
        {
        }

        protected override void DownloadThread()
        {
            GroupCollection rgroups;

            // This reads the same "login-encodedPassword" value that the settings dialog stores,
            // defaulting to empty when none has been saved.
            string user = Parrent.Settings.getString(Parrent.Settings.getPluginNodePath(Parrent.PluginClassName) + "/user", "");
            string url = Url;

            status = DownloadStatus.ConnectingTo;
            statusText = "Připojuji se...";
            OnStatusChanged(new DownloadStatusChangedEventArgs(status, statusText));

            // The lazy filename group, together with the optional ".html" suffix and the end
            // anchor, strips a trailing ".html". For example,
            // "rapidshare.com/files/123/foo.zip.html" gives "foo.zip".
            if (!Util.RegexMatch("(http://)?(www\\.)?rapidshare\\.com/files/\\d+/(?<filename>.+?)(\\.html)?$", url, out rgroups))
            {
                status = DownloadStatus.Failed;
                statusText = "Připojení se nezdařilo.";
                OnDownloadFailed(new DownloadFailedEventArgs(status, statusText, string.Empty));
                return;
            }

            try
            {
                // Path.GetFileName keeps only the last path segment of the captured name, so
                // "a/b.zip" is saved as "b.zip". The destination defaults to c:\.
                string savePath = Path.Combine(Parrent.Settings.getString("osd/settings/destination_path", @"c:\"), Path.GetFileName(rgroups["filename"].Value));
                wd.Clear();
                // The cookie is added for both the dotted and the bare domain forms, so it matches
                // the host as well as its subdomains. Each copy expires one year from now.
                Cookie cookie = new Cookie("user", user, "/", ".rapidshare.com");
                cookie.Expires = DateTime.Now.AddYears(1);
                wd.CookieContainer.Add(cookie);
                cookie = new Cookie("user", user, "/", "rapidshare.com");
                cookie.Expires = DateTime.Now.AddYears(1);
                wd.CookieContainer.Add(cookie);

                wd.Url = url;
                wd.Method = MethodType.Get;

                // When a file with that name already exists, its current length is passed as
                // AddRange. For example, a 1048576-byte partial file gives 1048576.
                if (File.Exists(savePath))
                    wd.AddRange = new FileInfo(savePath).Length;

                wd.Send();

                // kontrola jestli se jedna o premium download
                if (wd.Response == null ||
                    wd.Response.ContentType.IndexOf("text/html") > -1)
                {
                    // If no response comes back, or the reply is HTML, no file data was returned,
                    // so the page text decides which failure is reported.
                    string doc = wd.ResponseText;
                    // These marker comments mark the download as Obsoleted. Any other HTML page
                    // marks it as Failed.
                    if (doc.IndexOf("<!-- E#4 -->") > -1 || doc.IndexOf("<!-- E#5 -->") > -1)
                    {
                        status = DownloadStatus.Obsoleted;
                        statusText = "Smazáno...";
                        OnDownloadFailed(new DownloadFailedEventArgs(status, statusText, statusText));
                    }
                    else
                    {
                        status = DownloadStatus.Failed;
                        statusText = "Odkaz nenalezen.";
                        OnDownloadFailed(new DownloadFailedEventArgs(status, statusText, statusText));
                    }
                    // Returns without saving anything, so no completion event is raised after a
                    // failure.
                    return;
                }

                status = DownloadStatus.Transfering;
                statusText = "Stahuji...";
                OnStatusChanged(new DownloadStatusChangedEventArgs(status, statusText));

                wd.SaveToFile(savePath, delegate(object sender, SaveToFileProgressChangedEventArgs e)
                {
                    // Each progress report copies bytes received and the total into the fields
                    // before PositionChanged is raised.
                    position = e.BytesReceived;
                    size = e.TotalBytesToReceive;
                    OnPositionChanged(new PositionChangedEventArgs(position, size));
                });

                // Completion is reported only after SaveToFile returns, and it is followed by a
                // completion event that carries the saved path.
                status = DownloadStatus.Completed;
                statusText = "";
                OnStatusChanged(new DownloadStatusChangedEventArgs(status, statusText));
                OnDownloadComplete(new DownloadCompleteEventArgs(Url, savePath));
            }
            catch (Exception ex)
            {
                // Any exception thrown during the transfer ends here as Error, with the exception
                // message passed along as the failure detail.
                status = DownloadStatus.Error;
                statusText = "Stahování se nezdařilo.";
                OnDownloadFailed(new DownloadFailedEventArgs(status, statusText, ex.Message));
            }
        }
    }
}
