/*
 * Plugins dialog: it lists every available download plugin, with a check box that marks it as
 * active and icons for a premium account or a settings dialog. A row is checked when an active
 * plugin has the same class name. OK replaces the active set with the checked rows and saves the
 * plugin list and the settings file. Cancel closes without applying the checks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BrightIdeasSoftware;
using OSD.PluginBase;

namespace OSD.Program
{
    /// <summary>
    /// The plugin manager: every plugin in the plugins folder, the checked ones active.
    /// </summary>
    public class FormPlugins : Form
    {
        private readonly ListView listView;
        private readonly ImagesRenderer imagesRenderer = new ImagesRenderer();
        /// <summary>
        /// Both icons are made once per dialog at 16×16 and shared by all rows.
        /// </summary>
        private readonly Image premiumImage = new Bitmap(SystemIcons.Shield.ToBitmap(), 16, 16);
        private readonly Image settingsImage = new Bitmap(SystemIcons.Application.ToBitmap(), 16, 16);

        public FormPlugins()
        {
            Plugins plugins = Plugins.GetInstance();
            Button buttonSettings = new Button();
            Button buttonOK = new Button();
            Button buttonCancel = new Button();

            Text = "Pluginy";
            ClientSize = new Size(640, 260);
            StartPosition = FormStartPosition.CenterParent;

            listView = Util.CreateRenderedList(imagesRenderer, PluginImages);
            listView.SetBounds(10, 10, 620, 205);
            listView.CheckBoxes = true;
            listView.Columns.Add("Název", 170);
            listView.Columns.Add("Autor", 110);
            listView.Columns.Add("E-mail", 140);
            listView.Columns.Add("Web", 140);
            listView.Columns.Add("", 45);
            // Available and active plugins are matched by PluginClassName, not by reference.
            foreach (DownloadPlugin dp in Plugins.GetAvailablePlugins())
            {
                ListViewItem row = new ListViewItem(new[] { dp.Name, dp.Author, dp.AuthorEMail, dp.PluginWeb, "" });
                row.Tag = dp;
                row.Checked = plugins.Any(active => active.PluginClassName == dp.PluginClassName);
                listView.Items.Add(row);
            }

            buttonSettings.Text = "Nastavení...";
            buttonSettings.SetBounds(10, 225, 90, 25);
            buttonSettings.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            buttonSettings.Click += OnSettingsClick;
            buttonOK.Text = "OK";
            buttonOK.SetBounds(474, 225, 75, 25);
            buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            // OK has no DialogResult of its own. OnOKClick sets one after saving, and that closes
            // the dialog.
            buttonOK.Click += OnOKClick;
            buttonCancel.Text = "Zrušit";
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.SetBounds(555, 225, 75, 25);
            buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            Controls.AddRange(new Control[] { listView, buttonSettings, buttonOK, buttonCancel });
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            Util.SetSystemFont(Controls);
        }

        /// <summary>
        /// The last column shows an image for a premium account and one for a settings dialog.
        /// </summary>
        private object PluginImages(object plugin)
        {
            // Returns zero, one or two images for the image renderer, the premium icon first.
            DownloadPlugin dp = (DownloadPlugin)plugin;
            List<Image> images = new List<Image>();
            if (dp.HasPremiumAccount)
                images.Add(premiumImage);
            if (dp.HasSettingDialog)
                images.Add(settingsImage);
            return images;
        }

        private void OnSettingsClick(object sender, EventArgs e)
        {
            // Acts on the first selected row, checked or not. A plugin without a settings dialog
            // is ignored.
            if (listView.SelectedItems.Count == 0)
                return;
            DownloadPlugin dp = (DownloadPlugin)listView.SelectedItems[0].Tag;
            if (dp.HasSettingDialog)
                dp.ShowSettingDialog(this);
        }

        /// <summary>
        /// The checked plugins become the active ones, saved in the settings file.
        /// </summary>
        private void OnOKClick(object sender, EventArgs e)
        {
            Plugins plugins = Plugins.GetInstance();
            // The checked rows are passed in list order; unchecked plugins leave the active set.
            plugins.SetPlugins(listView.CheckedItems.Cast<ListViewItem>().Select(row => (DownloadPlugin)row.Tag));
            plugins.Save();
            // Writes the shared settings document to osd.xml as well.
            Settings.getInstance().Save();
            DialogResult = DialogResult.OK;
        }
    }
}
