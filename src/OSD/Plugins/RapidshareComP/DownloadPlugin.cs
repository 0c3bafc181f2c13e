/*
 * Provides the premium Rapidshare.com plugin: it claims URLs of the form
 * rapidshare.com/files/<number>/<name>, creates a RapidshareComPDownload for each one, and shows a
 * settings dialog for the premium login. The login and password are stored together as one
 * "login-encodedPassword" string under the plugin's settings node. The download code later reads
 * that string back as its cookie value. The password part is written by EncodePassword and read
 * back by DecodePassword.
 */
using System;
using System.Text;
using OSD.PluginBase;
using System.Windows.Forms;

namespace OSD.Plugins.RapidshareComP
{
    public class DownloadPlugin : OSD.PluginBase.DownloadPlugin
    {
        public DownloadPlugin(Settings settings)
            : base(settings)
        {
        }

        public override bool HasPremiumAccount
        {
            get { return true; }
        }

        public override string Name
        {
            get { return "Rapidshare.com Premium"; }
        }

        public override string Author
        {
            get { return "Caldania"; }
        }

        public override string AuthorEMail
        {
            get { return "author@downloader.example"; }
        }

        public override string PluginWeb
        {
            get { return "http://downloader.example"; }
        }

        public override bool IsSuitableUrl(string url)
        {
            return Util.RegexMatch(@"(http://)?(www\.)?rapidshare\.com/files/\d+/.+", url);
        }

        public override Download GetDownloadForUrl(string url)
        {
            // URLs that don't match return null, so callers must check for null.
            if (IsSuitableUrl(url))
                return new RapidshareComPDownload(url, this);
            
            return null;
        }

        public override bool HasSettingDialog
        {
            get { return true; }
        }

        public override DialogResult ShowSettingDialog(IWin32Window owner)
        {
            string user;
            string loginUsername;
            string loginPassword;
            string pluginNodePath = Settings.getPluginNodePath(PluginClassName);
            
            FormSettings fSettings = new FormSettings();

            // The default "-" splits into an empty login and an empty password, so the dialog
            // opens blank when nothing has been saved yet.
            user = Settings.getString(pluginNodePath + "/user", "-");
            // The split uses the last '-', so a login may contain dashes; the encoded password is
            // made only of '%' and hex digits and never contains one.
            loginUsername = user.Substring(0, user.LastIndexOf('-'));
            loginPassword = DecodePassword(user.Substring(user.LastIndexOf('-') + 1));

            fSettings.Login = loginUsername;
            fSettings.Password = loginPassword;

            DialogResult result = fSettings.ShowDialog(owner);

            if (result == DialogResult.OK)
            {
                // The stored value is only replaced when the dialog returns OK; cancelling leaves
                // the saved login unchanged.
                user = String.Format("{0}-{1}", fSettings.Login, EncodePassword(fSettings.Password));
                Settings.setString(pluginNodePath + "/user", user);
            }
            return result;
        }

        public static string EncodePassword(string password)
        {
            // An empty password encodes to an empty string, which DecodePassword turns back into
            // an empty string.
            if (password.Length == 0) return String.Empty;

            StringBuilder str = new StringBuilder();
            byte[] bytes = Encoding.ASCII.GetBytes(password);

            foreach (byte b in bytes)
            {
                // Each ASCII byte becomes '%' plus unpadded uppercase hex, so "ab" gives "%61%62"
                // and a byte of 10 gives "%A".
                str.Append("%" + b.ToString("X"));
            }

            return str.ToString();
        }

        public static string DecodePassword(string password)
        {
            if (password.Length == 0) return String.Empty;

            StringBuilder decoded = new StringBuilder();
            // The leading '%' is trimmed before splitting, so "%61%62" yields "61" and "62", which
            // decode to 'a' and 'b'.
            string[] bytes = password.Trim('%').Split('%');

            foreach (string b in bytes)
            {
                decoded.Append((Char)Convert.ToInt32(b, 16));
            }

            return decoded.ToString();
        }

    }
}
