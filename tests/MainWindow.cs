using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using OSD.Program;
using Xunit;

namespace OSD.Tests
{
    /// <summary>
    /// FormMain as Main runs it, with its message loop on one STA thread that serves every window
    /// in turn, as the program's one thread does; the test acts on it through Invoke.
    /// </summary>
    class MainWindow
    {
        private static readonly BlockingCollection<Action> runs = new BlockingCollection<Action>();
        public FormMain Form;
        private readonly ManualResetEvent closed = new ManualResetEvent(false);

        static MainWindow()
        {
            Thread thread = new Thread(delegate()
            {
                foreach (Action run in runs.GetConsumingEnumerable())
                    run();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public MainWindow()
        {
            // FormMain loads the active plugins itself, as at the program's start
            Plugins.GetInstance().Clear();
            ManualResetEvent shown = new ManualResetEvent(false);
            runs.Add(delegate
            {
                Form = new FormMain();
                Form.Shown += delegate { shown.Set(); };
                Application.Run(Form);
                closed.Set();
            });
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
            TestFolder.WaitFor(() => Do(condition));
        }

        public void Close()
        {
            Do(Form.Close);
            closed.WaitOne();
        }
    }
}
