/*
 * Main window that keeps a queue of download items, lets the user add, pause, retry, remove and
 * reorder them, and drives the queue from a one-second timer. On each tick every item runs its
 * Tick. Then, if no item holds a Download, the first queued item whose link a plugin accepts is
 * started. Events from the download threads are moved onto the UI thread before the list is
 * redrawn. Links copied to the clipboard are queued while the window handle exists. Every change
 * to the queue saves the list and redraws it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using BrightIdeasSoftware;
using OSD.PluginBase;

namespace OSD.Program
{
    /// <summary>
    /// The main window: the queue of links, run once a second, with the clipboard watched for new links.
    /// </summary>
    public class FormMain : Form
    {
        private readonly Plugins plugins;
        private readonly DownloadItems items;
        private readonly ListView listView;
        private readonly TextBox textUrl = new TextBox();
        private readonly TextBox textPassword = new TextBox();
        private readonly TextBox textNewFilename = new TextBox();
        private readonly TextBox textDescription = new TextBox();
        private readonly Label labelInfo = new Label();
        private readonly Timer timer = new Timer();
        private readonly FlagRenderer<DownloadStatus> flagRenderer = new FlagRenderer<DownloadStatus>();
        private ClipboardWatchDog clipboardWatchDog;

        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new FormMain());
        }

        public FormMain()
        {
            // Settings and plugins are shared single instances; the plugins dialog uses the same
            // ones.
            Settings settings = Settings.getInstance();
            plugins = Plugins.GetInstance();
            plugins.Load();
            items = new DownloadItems(settings);
            items.LoadList();
            // All four item events go to one handler, which tells them apart by the type of their
            // arguments.
            items.StatusChanged += OnItemEvent;
            items.DownloadStatusChanged += OnItemEvent;
            items.DownloadComplete += OnItemEvent;
            items.DownloadFailed += OnItemEvent;

            Text = "OSD - správce stahování";
            ClientSize = new Size(760, 430);

            AddControl(new Label(), "", "Odkaz:", 10, 13, 80);
            AddControl(textUrl, "textUrl", "", 90, 10, 660);
            AddControl(new Label(), "", "Heslo:", 10, 41, 80);
            AddControl(textPassword, "textPassword", "", 90, 38, 200);
            AddControl(new Label(), "", "Nový název:", 300, 41, 80);
            AddControl(textNewFilename, "textNewFilename", "", 380, 38, 370);
            AddControl(new Label(), "", "Popis:", 10, 69, 80);
            AddControl(textDescription, "textDescription", "", 90, 66, 580);
            AddButton("Přidat", 675, 65, OnAddClick);

            // Each queue button acts only on the first selected row, through OnSelected.
            AddButton("Pozastavit", 10, 95, delegate { OnSelected(item => item.Paused = !item.Paused); });
            AddButton("Znovu", 90, 95, delegate { OnSelected(item => item.ResetStatus()); });
            AddButton("Odebrat", 170, 95, delegate { OnSelected(item => items.Remove(item)); });
            AddButton("Nahoru", 250, 95, delegate { OnSelected(item => items.MoveUp(item)); });
            AddButton("Dolů", 330, 95, delegate { OnSelected(item => items.MoveDown(item)); });
            // Takes the new link from the same text box that the add button uses.
            AddButton("Změnit odkaz", 410, 95, delegate { OnSelected(item => item.Url = textUrl.Text.Trim()); }).Width = 100;
            AddButton("Pluginy...", 675, 95, delegate
            {
                using (FormPlugins formPlugins = new FormPlugins())
                    formPlugins.ShowDialog(this);
            });
            AddControl(labelInfo, "labelInfo", "", 10, 125, 740).ForeColor = Color.DarkRed;

            // The rendered column gets the live status of the item's download, or Stopped when the
            // item has none.
            listView = Util.CreateRenderedList(flagRenderer, delegate(object item)
            {
                Download download = ((DownloadItem)item).Download;
                return download == null ? DownloadStatus.Stopped : download.Status;
            });
            listView.SetBounds(10, 150, 740, 270);
            listView.Columns.Add("Odkaz", 280);
            listView.Columns.Add("Stav", 160);
            listView.Columns.Add("Velikost", 70);
            listView.Columns.Add("Staženo", 70);
            listView.Columns.Add("Rychlost", 70);
            listView.Columns.Add("", 70);
            Controls.Add(listView);

            // Only these three states get an icon. Inicializing also covers ConnectingTo and
            // RequestingPage, which share its value.
            flagRenderer.Add(DownloadStatus.Inicializing, new Bitmap(SystemIcons.Question.ToBitmap(), 16, 16));
            flagRenderer.Add(DownloadStatus.Downloading, new Bitmap(SystemIcons.Information.ToBitmap(), 16, 16));
            flagRenderer.Add(DownloadStatus.Waiting, new Bitmap(SystemIcons.Warning.ToBitmap(), 16, 16));

            Util.SetSystemFont(Controls);
            RefreshList();

            // This timer ticks on the UI thread, as do the item events posted by BeginInvoke, so
            // the two never run at the same time.
            timer.Interval = 1000;
            timer.Tick += OnTimerTick;
            timer.Start();
        }

        /// <summary>
        /// Every control gets a height of 23. The control is returned with its own type so that
        /// callers can set further properties.
        /// </summary>
        private T AddControl<T>(T control, string name, string text, int left, int top, int width) where T : Control
        {
            control.Name = name;
            control.Text = text;
            control.SetBounds(left, top, width, 23);
            Controls.Add(control);
            return control;
        }

        private Button AddButton(string text, int left, int top, EventHandler click)
        {
            Button button = AddControl(new Button(), "", text, left, top, 75);
            button.Click += click;
            return button;
        }

        /// <summary>
        /// Acts on the selected item, then saves and shows the queue.
        /// </summary>
        private void OnSelected(Action<DownloadItem> action)
        {
            // With nothing selected, the action is skipped and nothing is saved.
            if (listView.SelectedItems.Count == 0)
                return;
            action((DownloadItem)listView.SelectedItems[0].Tag);
            QueueChanged();
        }

        private void QueueChanged()
        {
            items.SaveList();
            RefreshList();
        }

        /// <summary>
        /// One row an item, the selection kept on its item.
        /// </summary>
        private void RefreshList()
        {
            // Rows are reused in place. The selection is remembered by item reference, so it
            // follows an item that moves; after MoveUp it is found one row higher.
            object selected = listView.SelectedItems.Count > 0 ? listView.SelectedItems[0].Tag : null;
            listView.BeginUpdate();
            // Surplus rows are removed first. A row is added when the loop reaches the current row
            // count, so there is exactly one row for each item.
            while (listView.Items.Count > items.Count)
                listView.Items.RemoveAt(listView.Items.Count - 1);
            for (int i = 0; i < items.Count; i++)
            {
                DownloadItem item = items[i];
                Download download = item.Download;
                // One text per column. The size and done columns stay empty for an item without a
                // download, and the last column's text is left empty.
                string[] texts = { item.Url, item.StatusText,
                                   download == null ? "" : Util.SizeFormat(download.Size),
                                   download == null ? "" : Util.SizeFormat(download.Position),
                                   Util.SizeFormat(item.TransferSpeed) + "/s", "" };
                if (i == listView.Items.Count)
                    listView.Items.Add(new ListViewItem(texts));
                for (int column = 0; column < texts.Length; column++)
                    listView.Items[i].SubItems[column].Text = texts[column];
                listView.Items[i].Tag = item;
                listView.Items[i].Selected = item == selected;
            }
            listView.EndUpdate();
        }

        private void OnAddClick(object sender, EventArgs e)
        {
            string url = textUrl.Text.Trim();
            // Duplicates, and links that no plugin accepts, are refused with a message; only an
            // accepted link clears the inputs.
            if (items.Exist(url))
            {
                labelInfo.Text = "Odkaz už je ve frontě.";
            }
            else if (!plugins.isPluginFor(url))
            {
                labelInfo.Text = "Odkaz nepřijímá žádný plugin.";
            }
            else
            {
                items.Add(url, textPassword.Text, textNewFilename.Text, textDescription.Text);
                labelInfo.Text = "";
                textUrl.Text = textPassword.Text = textNewFilename.Text = textDescription.Text = "";
                QueueChanged();
            }
        }

        /// <summary>
        /// Ticks every item and starts the first queued one when nothing is downloading.
        /// </summary>
        private void OnTimerTick(object sender, EventArgs e)
        {
            items.ForEach(item => item.Tick());
            bool downloading = false;
            // An item counts as active whenever it holds a Download object, whatever the state of
            // that download.
            items.ForEach(item => downloading |= item.Download != null);
            if (!downloading)
            {
                // At most one item starts per tick: the first one in queue order that is Queued
                // and whose link a plugin accepts.
                foreach (DownloadItem item in items)
                {
                    if (item.Status == DownloadItemStatus.Queued && plugins.isPluginFor(item.Url))
                    {
                        item.doDownload();
                        break;
                    }
                }
            }
            RefreshList();
        }

        /// <summary>
        /// The items' events come from the download threads; they are handled on this one.
        /// </summary>
        private void OnItemEvent(object sender, EventArgs e)
        {
            // Events that arrive while the form has no handle are dropped, because BeginInvoke
            // needs one.
            if (IsHandleCreated)
                BeginInvoke(new EventHandler(HandleItemEvent), sender, e);
        }

        private void HandleItemEvent(object sender, EventArgs e)
        {
            DownloadItem item = (DownloadItem)sender;
            // The arguments are matched by type. A wait updates the item's wait time, a completion
            // renames the file and writes the summary, and an item status change saves the list.
            WaitingStatusChangeEventArgs waiting = e as WaitingStatusChangeEventArgs;
            DownloadCompleteEventArgs complete = e as DownloadCompleteEventArgs;
            if (waiting != null)
                item.Wait(waiting.Wait, true);
            if (complete != null)
            {
                string file = complete.FileName;
                // When a new name is set, the file is moved to that name in the same folder before
                // the summary is written; dir\a.rar with the name b.rar becomes dir\b.rar.
                if (item.NewFilename.Length > 0)
                {
                    string renamed = Path.Combine(Path.GetDirectoryName(file), item.NewFilename);
                    File.Move(file, renamed);
                    file = renamed;
                }
                item.SaveSummary(file);
            }
            // Of the item events, only status changes save the list here.
            if (e is DownloadItemStatusChangedEventArgs)
                items.SaveList();
            RefreshList();
        }

        private void OnClipboardChanged(object sender, EventArgs e)
        {
            // A null separator array splits on white space, so several pasted links are checked
            // one by one. Links that no plugin accepts, or that are already queued, are skipped;
            // new ones are added with the link only.
            foreach (string link in Clipboard.GetText().Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            {
                if (plugins.isPluginFor(link) && !items.Exist(link))
                    items.Add(link);
            }
            QueueChanged();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // The watcher is bound to the window handle. It is created here and disposed in
            // OnHandleDestroyed, so it follows any new handle.
            clipboardWatchDog = new ClipboardWatchDog(Handle);
            clipboardWatchDog.ClipboardChanged += OnClipboardChanged;
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            clipboardWatchDog.Dispose();
            clipboardWatchDog = null;
            base.OnHandleDestroyed(e);
        }

        protected override void WndProc(ref Message m)
        {
            // Messages the watcher handles stop here; without a watcher, every message goes to the
            // base.
            if (clipboardWatchDog == null || !clipboardWatchDog.CheckWndProc(ref m))
                base.WndProc(ref m);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Stopping the timer first keeps a tick from starting a download while the list is
            // saved and the items are disposed.
            timer.Stop();
            items.SaveList();
            base.OnFormClosing(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The items are disposed only after the list was saved in OnFormClosing.
            items.Dispose();
            base.OnFormClosed(e);
        }
    }
}
