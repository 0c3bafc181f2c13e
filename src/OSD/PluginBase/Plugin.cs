using System;
using System.Windows.Forms;

namespace OSD.PluginBase
{
    /// <summary>
    /// Base of every plugin: its settings, its name for the settings file and what it tells about itself.
    /// </summary>
    public abstract class Plugin
    {
        private readonly Settings settings;

        protected Plugin(Settings settings)
        {
            this.settings = settings;
        }

        public Settings Settings
        {
            get { return settings; }
        }

        /// <summary>
        /// The type's full name without "OSD.Plugins.", which is also the stem of its dll file.
        /// </summary>
        public String PluginClassName
        {
            get { return GetType().FullName.Substring("OSD.Plugins.".Length); }
        }

        public abstract String Name { get; }
        public abstract String Author { get; }
        public abstract String AuthorEMail { get; }
        public abstract String PluginWeb { get; }
        public abstract bool HasSettingDialog { get; }

        public virtual DialogResult ShowSettingDialog(IWin32Window owner)
        {
            return DialogResult.None;
        }
    }

    /// <summary>
    /// A plugin that downloads the links of one site.
    /// </summary>
    public abstract class DownloadPlugin : Plugin
    {
        protected DownloadPlugin(Settings settings) : base(settings)
        {
        }

        public abstract bool HasPremiumAccount { get; }
        public abstract bool IsSuitableUrl(String url);
        public abstract Download GetDownloadForUrl(String url);
    }
}
