using System.IO;
using OSD.PluginBase;
using OSD.Program;
using Xunit;

namespace OSD.Tests
{
    /// <summary>
    /// The plugins download through the file-host replacement, started by DownloadItem.doDownload.
    /// </summary>
    public class DownloadTests
    {
        /// <summary>
        /// The result has to be the completion event, and the file it names has to hold exactly the
        /// bytes that were served.
        /// </summary>
        private static void AssertSaved(byte[] data, System.EventArgs result)
        {
            DownloadCompleteEventArgs complete = Assert.IsType<DownloadCompleteEventArgs>(result);
            Assert.Equal(data, File.ReadAllBytes(complete.FileName));
        }

        [Fact]
        public void UlozToDownloadsALinkAndAMirrorLink()
        {
            TestFolder.Enter();
            AssertSaved(TestFolder.Serve("ulozto.bin"), TestFolder.Download("http://uloz.to/123/ulozto.bin"));
            // The ulozto.sk host has to be accepted as well as uloz.to.
            AssertSaved(TestFolder.Serve("mirror.bin"), TestFolder.Download("http://www.ulozto.sk/124/mirror.bin"));
        }

        [Fact]
        public void PremiumDownloadSendsTheStoredAccount()
        {
            TestFolder.Enter();
            // The premium plugin is added after the two plugins loaded by default, so it sits at
            // index 2.
            Plugins.GetInstance().AddPluginByClassName("RapidshareComP.DownloadPlugin");
            DownloadPlugin premium = Plugins.GetInstance()[2];
            // EncodePassword is found by reflection and invoked without a target. It must stay a
            // public static method that takes one string.
            string encoded = (string)premium.GetType().GetMethod("EncodePassword").Invoke(null, new object[] { "tajne heslo" });
            // The stored account is the user name, a dash, then the encoded password, kept under
            // the plugin's node path plus "/user".
            Settings.getInstance().setString(Settings.getInstance().getPluginNodePath(premium.PluginClassName) + "/user", "uzivatel-" + encoded);

            AssertSaved(TestFolder.Serve("premium.bin"), TestFolder.Download("http://rapidshare.com/files/125/premium.bin"));

            // a link that ends in ".html" saves the file under its own name
            TestFolder.Serve("named.bin");
            Assert.Equal(Path.Combine(TestFolder.Folder, "named.bin"), Assert.IsType<DownloadCompleteEventArgs>(TestFolder.Download("http://rapidshare.com/files/131/named.bin.html")).FileName);
        }

        [Fact]
        public void FreeDownloadTakesTheCodeTypedIntoThePicture()
        {
            TestFolder.Enter();
            // The callback types the correct picture code.
            AssertSaved(TestFolder.Serve("free.bin"), TestFolder.Download("http://rapidshare.com/files/126/free.bin", () => TestFolder.AnswerCaptcha(true)));

            // the download form of a link that ends in ".html" ends in it too; the file keeps its own name
            TestFolder.Serve("namedfree.bin");
            Assert.Equal(Path.Combine(TestFolder.Folder, "namedfree.bin"), Assert.IsType<DownloadCompleteEventArgs>(TestFolder.Download("http://rapidshare.com/files/132/namedfree.bin.html", () => TestFolder.AnswerCaptcha(true))).FileName);
        }

        [Fact]
        public void FailuresAreReportedAndAPartialFileIsResumed()
        {
            TestFolder.Enter();
            // A missing file is reported as Deleted by the Rapidshare plugin.
            DownloadFailedEventArgs failed = Assert.IsType<DownloadFailedEventArgs>(TestFolder.Download("http://rapidshare.com/files/127/missing.bin"));
            Assert.Equal(DownloadStatus.Deleted, failed.Status);

            // The uloz.to plugin reports a missing file as Error, with its own status text.
            failed = Assert.IsType<DownloadFailedEventArgs>(TestFolder.Download("http://uloz.to/128/missing.bin"));
            Assert.Equal(DownloadStatus.Error, failed.Status);
            Assert.Equal("Odkaz nenalezen.", failed.StatusText);

            TestFolder.Serve("wrongcode.bin");
            // A wrongly typed picture code ends as Timeout, not as Error.
            failed = Assert.IsType<DownloadFailedEventArgs>(TestFolder.Download("http://rapidshare.com/files/129/wrongcode.bin", () => TestFolder.AnswerCaptcha(false)));
            Assert.Equal(DownloadStatus.Timeout, failed.Status);

            // the part already saved differs from the served file, so only a resumed download keeps it
            byte[] data = TestFolder.Serve("resume.bin");
            byte[] part = { (byte)~data[0], (byte)~data[1], (byte)~data[2] };
            File.WriteAllBytes(Path.Combine(TestFolder.Folder, "resume.bin"), part);
            // The expected file is the three saved bytes followed by the served bytes from offset
            // 3 on. A download restarted from zero would not match.
            part.CopyTo(data, 0);
            AssertSaved(data, TestFolder.Download("http://uloz.to/130/resume.bin"));
        }
    }
}
