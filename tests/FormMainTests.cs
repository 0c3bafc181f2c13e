using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using OSD.Program;
using Xunit;

namespace OSD.Tests
{
    public class FormMainTests
    {
        [Fact]
        public void AddedLinkIsQueuedSavedAndBackOnTheNextStart()
        {
            TestFolder.Enter();
            MainWindow window = new MainWindow();
            // The same link again, a link no plugin handles, and an empty string are all rejected,
            // so only one item stays.
            window.Do(() => window.Add("http://uloz.to/201/added.bin"));
            window.Do(() => window.Add("http://example.com/201/added.bin"));
            window.Do(() => window.Add("http://uloz.to/201/added.bin"));
            window.Do(() => window.Add(""));
            // Each rejected link leaves a message in labelInfo.
            Assert.NotEqual("", window.Do(() => window.Get<Label>("labelInfo").Text));
            Assert.Equal(new[] { "http://uloz.to/201/added.bin" }, window.Do(() => window.Items.Select(item => item.Url).ToArray()));
            // Add stores the queue straight away; this is read through a new Settings object while
            // the window is still open.
            Assert.Equal("http://uloz.to/201/added.bin", new Settings().getString("osd/files/file/url", ""));
            window.Close();

            // The second window has to load the saved queue when it starts.
            window = new MainWindow();
            Assert.Equal(new[] { "http://uloz.to/201/added.bin" }, window.Do(() => window.Items.Select(item => item.Url).ToArray()));
            window.Close();
        }

        [Fact]
        public void QueueDownloadsRenamesAndWritesTheSummary()
        {
            TestFolder.Enter();
            byte[] data = TestFolder.Serve("queued.bin");
            string renamed = Path.Combine(TestFolder.Folder, "renamed.bin");
            MainWindow window = new MainWindow();
            // The second argument is the new file name the download is saved under.
            window.Do(() => window.Add("http://uloz.to/202/queued.bin", "renamed.bin"));

            // The test waits for both the Downloaded status and the summary file next to the
            // renamed file before reading either.
            window.WaitFor(() => window.Items[0].Status == DownloadItemStatus.Downloaded && File.Exists(renamed + ".txt"));
            window.Close();
            Assert.Equal(data, File.ReadAllBytes(renamed));
            Assert.Contains("Odkaz: http://uloz.to/202/queued.bin", File.ReadAllText(renamed + ".txt"));
        }

        [Fact]
        public void WaitOfTheFreePluginCountsDownInStatusText()
        {
            TestFolder.Enter();
            TestFolder.Serve("waiting.bin");
            MainWindow window = new MainWindow();
            window.Do(() => window.Add("http://rapidshare.com/files/203/waiting.bin"));

            // While the free plugin waits, its status text shows the count-down.
            window.WaitFor(() => window.Items[0].StatusText.Contains("Čekám"));
            // The main window's thread waits while the download's thread shows the picture code:
            // under Mono both would use the one text caret at once.
            window.Do(() => TestFolder.AnswerCaptcha(true));
            window.WaitFor(() => window.Items[0].Status == DownloadItemStatus.Downloaded);
            window.Close();
        }

        [Fact]
        public void ClipboardLinkIsQueued()
        {
            TestFolder.Enter();
            MainWindow window = new MainWindow();
            window.Do(delegate
            {
                Clipboard.SetText("Soubor: http://uloz.to/204/clip.bin a http://example.com/x");
                // WndProc is protected, so it is called by reflection with a message built for the
                // form's handle.
                object[] message = { Message.Create(window.Form.Handle, 0x0308, IntPtr.Zero, IntPtr.Zero) };
                typeof(FormMain).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window.Form, message);
            });
            // Only the link a plugin handles is taken from the clipboard text; the example.com
            // link is dropped.
            Assert.Equal(new[] { "http://uloz.to/204/clip.bin" }, window.Do(() => window.Items.Select(item => item.Url).ToArray()));
            window.Close();
        }

        [Fact]
        public void PauseRetryMoveAndRemoveActOnTheSelectedItem()
        {
            TestFolder.Enter();
            MainWindow window = new MainWindow();
            // All steps run in one Do, so they happen on the window's thread one after another.
            window.Do(delegate
            {
                window.Add("http://uloz.to/205/a.bin");
                window.Add("http://uloz.to/205/b.bin");
                window.Add("http://uloz.to/205/c.bin");
                // Row 1 holds the "b" link.
                window.Select(1);
                window.Click("Pozastavit");
                Assert.Equal(DownloadItemStatus.Paused, window.Items[1].Status);
                window.Click("Znovu");
                Assert.Equal(DownloadItemStatus.Queued, window.Items[1].Status);
                window.Click("Dolů");
                // By now b is the last item, so this second move down changes nothing.
                window.Click("Dolů");
                Assert.Equal(new[] { 'a', 'c', 'b' }, window.Items.Select(item => item.Url[19]));
                // The selection followed b, so moving up puts it back between a and c.
                window.Click("Nahoru");
                Assert.Equal(new[] { 'a', 'b', 'c' }, window.Items.Select(item => item.Url[19]));
                window.Click("Odebrat");
                Assert.Equal(new[] { 'a', 'c' }, window.Items.Select(item => item.Url[19]));
            });
            window.Close();
        }
    }
}
