using System;
using System.Linq;
using System.Windows.Forms;
using OSD.PluginBase;
using OSD.Program;
using Xunit;

namespace OSD.Tests
{
    /// <summary>
    /// The plugin manager, opened from the main window's button.
    /// </summary>
    public class FormPluginsTests
    {
        private static Form OpenPlugins(MainWindow window)
        {
            // BeginInvoke is used because the click shows a modal form, and Invoke would block
            // until that form closes. The form is then found by its name.
            window.Form.BeginInvoke((Action)(() => window.Click("Pluginy...")));
            return TestFolder.WaitForForm("FormPlugins");
        }

        /// <summary>
        /// Presses the button that closes a form shown modally on the main window's thread.
        /// </summary>
        private static void Press(Form form, string text)
        {
            // The controls belong to the main window's thread, so the click is invoked there. The
            // method returns only once the form is hidden.
            form.Invoke((Action)(() => form.Controls.OfType<Button>().Single(b => b.Text == text).PerformClick()));
            TestFolder.WaitFor(() => !form.Visible);
        }

        private static void CheckPremium(Form form, bool check)
        {
            form.Invoke((Action)delegate
            {
                ListView list = (ListView)form.Controls.Find("listView", true).Single();
                // The premium row is found by its display text.
                list.Items.Cast<ListViewItem>().Single(row => row.Text == "Rapidshare.com Premium").Checked = check;
            });
        }

        /// <summary>
        /// Clearing and loading again means the active list comes only from what was stored.
        /// </summary>
        private static string[] ActiveAfterRestart()
        {
            Plugins.GetInstance().Clear();
            Plugins.GetInstance().Load();
            return Plugins.GetInstance().Select(p => p.PluginClassName).ToArray();
        }

        [Fact]
        public void CheckedPluginsBecomeActiveAndSurviveARestart()
        {
            TestFolder.Enter();
            MainWindow window = new MainWindow();

            Form form = OpenPlugins(window);
            CheckPremium(form, true);
            Press(form, "OK");
            // OK takes effect at once in the running list as well as after a restart.
            Assert.Contains("RapidshareComP.DownloadPlugin", Plugins.GetInstance().Select(p => p.PluginClassName));
            Assert.Contains("RapidshareComP.DownloadPlugin", ActiveAfterRestart());

            form = OpenPlugins(window);
            CheckPremium(form, false);
            Press(form, "OK");
            Assert.DoesNotContain("RapidshareComP.DownloadPlugin", ActiveAfterRestart());

            form = OpenPlugins(window);
            CheckPremium(form, true);
            // Zrušit throws the check away, so the premium plugin stays inactive after the
            // previous uncheck.
            Press(form, "Zrušit");
            Assert.DoesNotContain("RapidshareComP.DownloadPlugin", Plugins.GetInstance().Select(p => p.PluginClassName));
            window.Close();
        }

        [Fact]
        public void PremiumSettingsDialogStoresTheAccountItsDownloadSends()
        {
            TestFolder.Enter();
            Settings settings = Settings.getInstance();
            string user = settings.getPluginNodePath("RapidshareComP.DownloadPlugin") + "/user";
            // A placeholder account is stored first, so a later successful download shows that the
            // dialog saved the account.
            settings.setString(user, "-");
            MainWindow window = new MainWindow();
            Form form = OpenPlugins(window);
            form.Invoke((Action)(() => ((ListView)form.Controls.Find("listView", true).Single()).Items[1].Selected = true));

            // OK stores the account that the download below sends. Zrušit, with different values,
            // must leave that account as it is.
            foreach (string button in new[] { "OK", "Zrušit" })
            {
                form.BeginInvoke((Action)(() => form.Controls.OfType<Button>().Single(b => b.Text == "Nastavení...").PerformClick()));
                Form dialog = TestFolder.WaitForForm("FormSettings");
                dialog.Invoke((Action)delegate
                {
                    // The first text box is the user name and the second the password.
                    TextBox[] boxes = dialog.Controls.OfType<TextBox>().ToArray();
                    boxes[0].Text = button == "OK" ? "uzivatel" : "jiny";
                    boxes[1].Text = button == "OK" ? "tajne heslo" : "jine heslo";
                });
                Press(dialog, button);
            }
            Press(form, "Zrušit");
            window.Close();

            // The manager was closed with Zrušit, so the plugin is added here for the download.
            Plugins.GetInstance().AddPluginByClassName("RapidshareComP.DownloadPlugin");
            byte[] data = TestFolder.Serve("account.bin");
            DownloadCompleteEventArgs complete = Assert.IsType<DownloadCompleteEventArgs>(TestFolder.Download("http://rapidshare.com/files/301/account.bin"));
            Assert.Equal(data, System.IO.File.ReadAllBytes(complete.FileName));
        }
    }
}
