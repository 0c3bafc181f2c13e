using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using OSD.Program;
using Xunit;

namespace OSD.Tests
{
    /// <summary>
    /// FormMain as Main runs it, on its own STA thread with its message loop; the test acts on it
    /// through Invoke.
    /// </summary>
    class MainWindow
    {
        public FormMain Form;
        private readonly Thread thread;

        public MainWindow()
        {
            ManualResetEvent shown = new ManualResetEvent(false);
            thread = new Thread(delegate()
            {
                Form = new FormMain();
                Form.Shown += delegate { shown.Set(); };
                Application.Run(Form);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(shown.WaitOne(30000));
        }

        public T Do<T>(Func<T> action)
        {
            return (T)Form.Invoke(action);
        }

        public void Do(Action action)
        {
            Form.Invoke(action);
        }

        public T Get<T>(string name) where T : Control
        {
            return (T)Form.Controls.Find(name, true).Single();
        }

        public void Click(string text)
        {
            Form.Controls.OfType<Button>().Single(b => b.Text == text).PerformClick();
        }

        /// <summary>
        /// Types the link into the form and presses Přidat.
        /// </summary>
        public void Add(string url, string newFilename = "")
        {
            Get<TextBox>("textUrl").Text = url;
            Get<TextBox>("textNewFilename").Text = newFilename;
            Click("Přidat");
        }

        public DownloadItem[] Items
        {
            get { return Get<ListView>("listView").Items.Cast<ListViewItem>().Select(row => (DownloadItem)row.Tag).ToArray(); }
        }

        public void Select(int index)
        {
            Get<ListView>("listView").Items[index].Selected = true;
        }

        /// <summary>
        /// Waits until the condition, checked on the form's thread, holds.
        /// </summary>
        public void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 600 && !Do(condition); i++)
                Thread.Sleep(100);
            Assert.True(Do(condition));
        }

        public void Close()
        {
            Do(Form.Close);
            thread.Join();
        }
    }
}
