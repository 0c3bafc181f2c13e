/*
 * Recognises file-page URLs of one file-hosting site and runs a free download for each one through
 * a Download object. DownloadPlugin only matches the URL and creates RapidshareComDownload. Its
 * DownloadThread walks the site in a fixed order: fetch the file page, post the free-download
 * choice, optionally fetch a captcha image and ask the user for the code while a page-given
 * countdown runs, then post the code and stream the file to the destination folder. Every step
 * reuses wd, and every early exit raises OnDownloadFailed first. The read-only properties return
 * the status and progress fields that the thread sets.
 */
using System;
using System.Net;

using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Threading;

using OSD.PluginBase;

namespace OSD.Plugins.RapidshareCom {
  public class DownloadPlugin : OSD.PluginBase.DownloadPlugin {

    public DownloadPlugin(Settings settings) : base(settings) { }

    /// <summary>
    /// Has premium account?
    /// </summary>
    public override bool HasPremiumAccount {
      // Fixed at false, so this plugin always takes the free-download path.
      get { return false; }
    }

    /// <summary>
    /// Plugin name
    /// </summary>
    public override string Name {
      get { return "Rapidshare.com"; }
    }

    /// <summary>
    /// Plugin author
    /// </summary>
    public override string Author {
      get { return "Plugin Author"; }
    }

    /// <summary>
    /// Auhor's e-mail
    /// </summary>
    public override string AuthorEMail {
      get { return "author@mail.example"; }
    }

    /// <summary>
    /// OSD Web site
    /// </summary>
    public override string PluginWeb {
      get { return "http://osd.example"; }
    }

    /// <summary>
    /// Has plugin setting dialog?
    /// </summary>
    public override bool HasSettingDialog {
      get { return true; }
    }

    /// <summary>
    /// Is url suitable for this plugin?
    /// </summary>
    /// <param name="url"></param>
    /// <returns>True/False</returns>
    public override bool IsSuitableUrl(string url) {
      return Util.RegexMatch(
        @"(http://)?(www\.)?rapidshare\.com/files/\d+/.+",
        url);
    }

    /// <summary>
    /// Return right download object for this plugin, task object.
    /// </summary>
    /// <param name="url"></param>
    /// <returns>Download object or null</returns>
    public override Download GetDownloadForUrl(string url) {
      // Any URL that fails the same test used by IsSuitableUrl yields null.
      if (IsSuitableUrl(url)) {
        return new RapidshareComDownload(url, this);
      }
      return null;
    }
  }


  // ********** RAPIDSHARE.COM IMPLEMENTATION **********
  internal class RapidshareComDownload : Download {
    /// <summary>
    /// Position and size are written only by the save-progress callback, so they stay 0 until bytes
    /// arrive.
    /// </summary>
    private long position;
    private long size;
    /// <summary>
    /// Filled from the captcha page's countdown and reset to 0 after the wait.
    /// </summary>
    private int waitTime;

    private DownloadStatus status = DownloadStatus.Inicializing;
    private string statusText = "";

    public RapidshareComDownload(string url, OSD.PluginBase.DownloadPlugin parrent) 
      : base(url, parrent) { }

    #region "properties"
    /// <summary>
    /// Current status
    /// </summary>
    public override DownloadStatus Status {
      get { return this.status; }
    }

    /// <summary>
    /// Current status text
    /// </summary>
    public override string StatusText {
      get { return this.statusText; }
    }

    /// <summary>
    /// File size in bytes. If size equals -1 then size is unknow.
    /// </summary>
    public override long Size {
      get { return this.size; }
    }

    /// <summary>
    /// Current position 
    /// </summary>
    public override long Position {
      get { return this.position; }
    }

    /// <summary>
    /// Waiting time. If 0 then no wait.
    /// </summary>
    public override int WaitTime {
      get { return this.waitTime; }
    }
    #endregion

    #region "methods"
    /// <summary>
    /// Clear all resources
    /// </summary>
    protected override void ClearResources() { }


    /// <summary>
    /// Process download
    /// </summary>
    protected override void DownloadThread() {
      // The three GroupCollection locals hold matches from the file page, the captcha image and
      // the countdown script.
      String response;

      GroupCollection m;
      String firstUrl, secondUrl;

      GroupCollection m2;
      String imgUrl;

      GroupCollection m3;

      FormCaptcha fCaptcha;

      status = DownloadStatus.Inicializing;
      statusText = "Připojuji se...";
      OnStatusChanged(new DownloadStatusChangedEventArgs(status, statusText));
      try {
        // wd is cleared before every request, so no URL, method, referer or query values carry
        // over from the previous step.
        wd.Clear();

        wd.Url = Url;
        wd.Method = MethodType.Get;

        wd.Send();
        response = wd.ResponseText;
      }
      catch (Exception e) {
        status = DownloadStatus.Failed;
        statusText = "Připojení se nezdařilo.";
        OnDownloadFailed(new DownloadFailedEventArgs(status, statusText, e.Message));
        return;
      }

      // An empty body and a page without the expected form both end the download before the second
      // request is made.
      if (response.Length == 0) {
        status = DownloadStatus.Failed;
        statusText = "Odkaz nenalezen.";
        OnDownloadFailed(new DownloadFailedEventArgs(status, statusText, statusText));
        return;
      }
      else if (!Util.RegexMatch(
        "(?i)<form action=\"(?<url>http://[^.]+.rapidshare.com/files/\\d+/(?<filename>[^\"]+))\"[^>]+>",
        response,
        out m)) {

        // When the form is missing, either of these two marker comments in the page reports the
        // file as Deleted rather than Failed.
        if(response.IndexOf("<!-- E#4 -->") > -1 || response.IndexOf("<!-- E#5 -->") > -1) {
          status = DownloadStatus.Deleted;
          statusText = "Smazáno...";
          OnDownloadFailed(new DownloadFailedEventArgs(status, statusText, statusText));
          return;
        }

        status = DownloadStatus.Failed;
        statusText = "Odkaz nenalezen.";
        OnDownloadFailed(new DownloadFailedEventArgs(status, statusText, statusText));
        return;
      }

      // This form action URL is posted to next and is later sent as the referer for the captcha
      // and final requests.
      firstUrl = m["url"].Value;

      // select free download
      try {
        wd.Clear();
        wd.Url = firstUrl;
        wd.Method = MethodType.Post;
        // The POST carries dl.start=Free, with the original page URL as the referer.
        wd.QueryString.Add("dl.start", "Free");
        wd.Referer = Url;

        wd.Send();
        response = wd.ResponseText;
        }
        catch(Exception e) {
        status = DownloadStatus.Failed;
        statusText = "Připojení se nezdařilo.";
        OnDownloadFailed(new DownloadFailedEventArgs(status, statusText, e.Message));
        return;
      }

      if (response.Length == 0) {
        status = DownloadStatus.Failed;
        statusText = "Odkaz nenalezen.";
        OnDownloadFailed(new DownloadFailedEventArgs(status, statusText, statusText));
        return;
      }
      else if (!Util.RegexMatch(
        "(?i)action=\"(?<url>http://[^.]+.rapidshare.com/files/\\d+/\\d+/(?<filename>[^\"]+?)(\\.html)?)\" method=\"post\">",
        response,
        out m)) {
        status = DownloadStatus.Failed;
        statusText = "Odkaz nenalezen.";
        OnDownloadFailed(new DownloadFailedEventArgs(status, statusText, statusText));
        return;
      }

      // The lazy filename group and the optional .html suffix keep a trailing .html out of the
      // captured name.
      secondUrl = m["url"].Value;

      string code = "";
      // GetFileName keeps only the last path part of the captured name, and empty, "." and ".."
      // are rejected so the save path stays inside the destination folder.
      string fileName = System.IO.Path.GetFileName(m["filename"].Value);
      if (fileName.Length == 0 || fileName == "." || fileName == "..") {
        status = DownloadStatus.Failed;
        statusText = "Odkaz nenalezen.";
        OnDownloadFailed(new DownloadFailedEventArgs(status, statusText, statusText));
        return;
      }
      // The destination folder comes from settings and defaults to c:\ when the key is unset.
      string saveFile = System.IO.Path.Combine(Parrent.Settings.getString("osd/settings/destination_path", "c:\\"), fileName);

      // captcha processing
      if (Util.RegexMatch(
        @"'<img src=""(?<url>[^""]+)""><br>here", response, out m2)) {
        imgUrl = m2["url"].Value;

        // If the countdown script is missing or does not parse, waitTime stays 0 and no wait is
        // reported or enforced.
        waitTime = 0;
        if (Util.RegexMatch(@"<script>var c=(?<wait>\d+); var", response, out m3)) {
          try {
            // Four seconds are added to the page value, so var c=30 gives a 34-second wait.
            this.waitTime = int.Parse(m3["wait"].Value) + 4;
          }
          catch { }
        }

        try {
          wd.Clear();
          wd.Url = imgUrl;
          wd.Referer = firstUrl;
          wd.Method = MethodType.Get;
          wd.Send();

          // The wait starts counting before the dialog opens, so time the user spends typing the
          // code counts toward it.
          if (this.waitTime > 0) {
            OnStatusChanged(new WaitingStatusChangeEventArgs(DownloadStatus.Waiting, "", this.WaitTime));
          }

          DateTime start = DateTime.Now;

          // show captcha dialog
          fCaptcha = new FormCaptcha(System.Drawing.Image.FromStream(wd.ResponseStream));
          fCaptcha.ShowDialog();
          code = fCaptcha.Code;
          fCaptcha.Dispose();

          // Only the part of the wait not already spent in the dialog is slept. For a 34-second
          // wait and 10.5 s in the dialog, (int)23.5 gives 23000 ms.
          TimeSpan ts = (DateTime.Now - start);

          if (ts.TotalSeconds < this.waitTime) {
            Thread.Sleep((int)(this.waitTime - ts.TotalSeconds)*1000);
          }

          this.waitTime = 0;
        }
        catch {
          // A failure anywhere in fetching or decoding the image, showing the dialog or sleeping
          // is reported as CaptchaError.
          status = DownloadStatus.CaptchaError;
          statusText = "Chyba při získávání captcha obrázku.";
          OnDownloadFailed(new DownloadFailedEventArgs(status, statusText, statusText));
          return;
        }
      }

      // download now
      try {
        wd.Clear();
        wd.Url = secondUrl;
        wd.Referer = firstUrl;
        wd.Method = MethodType.Post;
        wd.QueryString.Add("mirror", "on");
        // Code is still empty here when the page had no captcha image.
        wd.QueryString.Add("accesscode", code);
        wd.QueryString.Add("actionstring", "Download via");
 
        // if file already exists, we resume it
        if (System.IO.File.Exists(saveFile)) {
          // For example, a 1000-byte partial file sets AddRange to 1000.
          wd.AddRange = new System.IO.FileInfo(saveFile).Length;
        }

        wd.Send();

        // A missing response or an HTML content type means the server sent no file. The thrown
        // WebException lands in the catch below.
        if (wd.Response == null || wd.Response.ContentType.IndexOf("text/html") > -1)
          throw new WebException();

        status = DownloadStatus.Transfering;
        statusText = "Stahuji...";

        OnStatusChanged(new DownloadStatusChangedEventArgs(status, statusText));

        // save file
        wd.SaveToFile(saveFile,
          delegate(object sender, SaveToFileProgressChangedEventArgs e) {
            // The callback stores each progress report so that Position and Size follow the
            // transfer before listeners are told.
            position = e.BytesReceived;
            size = e.TotalBytesToReceive;
            OnPositionChanged(new PositionChangedEventArgs(position, size));
          }
        );

        // Complete is set only after SaveToFile returns.
        status = DownloadStatus.Complete;
        statusText = "";

        OnStatusChanged(new DownloadStatusChangedEventArgs(status, statusText));
        OnDownloadComplete(new DownloadCompleteEventArgs(Url, saveFile));
      }
      catch (Exception e) {
        // Every exception in the final step, including the content-type check, is reported with
        // the Timeout status and the exception's message.
        status = DownloadStatus.Timeout;
        statusText = "Stahování se nezdařilo.";
        OnDownloadFailed(new DownloadFailedEventArgs(status, statusText, e.Message));
        return;
      }
    }
    #endregion
  }
}
