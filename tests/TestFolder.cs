using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using FileHosts;
using OSD;
using OSD.Program;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OSD.Tests
{
    /// <summary>
    /// Runs the tests as the program runs: in a working folder with plugins/ and the shipped
    /// settings file, copied from the build output into a new temporary folder.
    /// </summary>
    static class TestFolder
    {
        public static string Folder;
        /// <summary>
        /// The file-host replacement, serving the files of Folder/served, with a premium account
        /// "uzivatel" and the password "tajne heslo"; the program reaches it as its proxy.
        /// </summary>
        public static FileHostServer Server;

        /// <summary>
        /// Enters the folder, with the active plugins loaded and an empty queue.
        /// </summary>
        public static void Enter()
        {
            if (Folder == null)
            {
                string output = AppDomain.CurrentDomain.BaseDirectory;
                Folder = Path.Combine(Path.GetTempPath(), "osd-tests-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(Path.Combine(Folder, Plugins.PLUGIN_PATH));
                File.Copy(Path.Combine(output, Settings.SETTINGS_FILE), Path.Combine(Folder, Settings.SETTINGS_FILE));
                foreach (string file in Directory.GetFiles(Path.Combine(output, Plugins.PLUGIN_PATH)))
                    File.Copy(file, Path.Combine(Folder, Plugins.PLUGIN_PATH, Path.GetFileName(file)));
                Environment.CurrentDirectory = Folder;
                Settings.getInstance().setString("osd/settings/destination_path", Folder);

                TcpListener free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                int port = ((IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();
                Directory.CreateDirectory(Path.Combine(Folder, "served"));
                Server = new FileHostServer(port, Path.Combine(Folder, "served"), 0, "uzivatel", "tajne heslo");
                Server.Start();
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
            }
            Plugins.GetInstance().Clear();
            Plugins.GetInstance().Load();
            XmlNode files = Settings.getInstance().getNode("osd/files");
            if (files != null)
                files.ParentNode.RemoveChild(files);
        }

        /// <summary>
        /// Puts a file of random bytes among the served ones and returns its bytes.
        /// </summary>
        public static byte[] Serve(string name)
        {
            byte[] data = new byte[200000];
            new Random().NextBytes(data);
            File.WriteAllBytes(Path.Combine(Folder, "served", name), data);
            return data;
        }

        /// <summary>
        /// Downloads the link through a new DownloadItem and returns the arguments of its
        /// DownloadComplete or DownloadFailed event; whileRunning runs once the download started.
        /// </summary>
        public static EventArgs Download(string url, Action whileRunning = null)
        {
            DownloadItem item = new DownloadItem(url);
            EventArgs result = null;
            ManualResetEvent done = new ManualResetEvent(false);
            item.DownloadComplete += (s, e) => { result = e; done.Set(); };
            item.DownloadFailed += (s, e) => { result = e; done.Set(); };
            item.doDownload();
            if (whileRunning != null)
                whileRunning();
            Assert.True(done.WaitOne(60000), item.Status + ": " + item.StatusText);
            return result;
        }

        /// <summary>
        /// Waits until a form of that class is shown, and returns it.
        /// </summary>
        public static Form WaitForForm(string className)
        {
            Form form = null;
            WaitFor(() => (form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == className && f.Visible)) != null);
            return form;
        }

        public static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 300 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        /// <summary>
        /// Types the code of the picture the replacement issued (or a wrong one) into the shown
        /// FormCaptcha and presses its OK button.
        /// </summary>
        public static void AnswerCaptcha(bool rightCode)
        {
            Form form = WaitForForm("FormCaptcha");
            form.Invoke((MethodInvoker)delegate
            {
                form.Controls.OfType<TextBox>().Single().Text = rightCode ? Server.LastCode : "0000";
                form.Controls.OfType<Button>().Single().PerformClick();
            });
            WaitFor(() => !form.Visible);
        }
    }
}
