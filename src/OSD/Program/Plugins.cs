using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;
using System.IO;
using OSD.PluginBase;


namespace OSD.Program
{
	/// <summary>
	/// This Class manages all the installed plugins
	/// It is a singelton class.
	/// </summary>
	public class Plugins : IEnumerable<DownloadPlugin>
	{
		/// <summary>
        /// Name of the Path with installed Plugins
		/// </summary>
        public const String PLUGIN_PATH = "plugins";
        private static Plugins plugins;
        private readonly List<DownloadPlugin> pluginList;
        private readonly Settings settings;
        /// <summary>
        /// This Event is raised after the settings are saved.
        /// It's used to reload the Hook-Plugin
        /// </summary>
        public event EventHandler ReloadPlugins;

        private Plugins(Settings settings)
        {
            pluginList = new List<DownloadPlugin>();
            this.settings = settings;
        }

        public DownloadPlugin this[int index]
        {
            get
            {
                return pluginList[index];
            }
        }

        public int Count
        {
            get { return pluginList.Count; }
        }

        #region IEnumerable<DownloadPlugin> Members

        IEnumerator<DownloadPlugin> IEnumerable<DownloadPlugin>.GetEnumerator()
        {
            return pluginList.GetEnumerator();
        }

        public IEnumerator GetEnumerator()
        {
            return ((IEnumerable<DownloadPlugin>)this).GetEnumerator();
        }

        #endregion
		/// <summary>
		/// returns the instance of Plugins
		/// </summary>
		/// <returns>the Plugins-Instance</returns>
        public static Plugins GetInstance()
        {
            // Created lazily on the first call, and every later call returns the same instance.
            if (plugins == null)
            {
                plugins = new Plugins(Settings.getInstance());
            }
            return plugins;
        }
		/// <summary>
		/// checks if there is a Plugin for this url.
		/// </summary>
		/// <param name="url">the url to check</param>
		/// <returns>true if there is a Plugin</returns>
        public bool isPluginFor(String url)
        {
            // Plugins are asked in list order, and the first one that accepts the url wins.
            foreach (DownloadPlugin dp in pluginList)
            {
                if (dp.IsSuitableUrl(url))
                {
                    return true;
                }
            }
            return false;
        }
		/// <summary>
		/// Returns the Download-Object from the suitable plugin
		/// </summary>
		/// <param name="url">the url</param>
		/// <returns>The Download-Object from the suitable plugin</returns>
        public Download GetDownloadFor(String url)
        {
            // The same first-match order as isPluginFor is used, so both agree on which plugin
            // handles a url. Null means no plugin matched.
            foreach (DownloadPlugin dp in pluginList)
            {
                if (dp.IsSuitableUrl(url))
                {
                    return dp.GetDownloadForUrl(url);
                }
            }
            return null;
        }
		/// <summary>
		/// Creates an Instance from the selected dll-file
		/// </summary>
		/// <param name="filename">The dll-filename</param>
		/// <returns>An Instance from a Plugin</returns>
        public static DownloadPlugin GetPlugin(String filename)
        {
            // Any failure while loading or creating the plugin is swallowed, and the caller gets
            // null, just as for a file that is not a plugin.
            try
            {
                if (!File.Exists(filename))
                {
                    return null;
                }
                String className;
                // The type name comes from the file name alone. For example,
                // "plugins\Foo.DownloadPlugin.dll" gives the stem "Foo.DownloadPlugin" and the
                // type "OSD.Plugins.Foo.DownloadPlugin". Either separator is accepted.
                if (filename.LastIndexOf("\\") > -1)
                    className = filename.Substring(filename.LastIndexOf("\\") + 1);
                else if (filename.LastIndexOf("/") > -1)
                    className = filename.Substring(filename.LastIndexOf("/") + 1);
                else
                    className = filename;
                // This check is case-sensitive, so a file ending in ".DLL" keeps its extension and
                // then fails the ".DownloadPlugin" test below.
                if (className.EndsWith(".dll"))
                    className = className.Substring(0, className.Length - 4);
                if (!className.EndsWith(".DownloadPlugin"))
                    return null;
                Type type = null;
                // The file is loaded into the process only after its name has passed the checks
                // above, so any other DLL in the folder is never loaded.
                Assembly assembly = Assembly.LoadFrom(filename);
                if (assembly != null)
                    type = assembly.GetType("OSD.Plugins." + className);
                if (type != null)
                {
                        // The plugin type must have a public constructor that takes the Settings
                        // object.
                        return (DownloadPlugin)Activator.CreateInstance(type, Settings.getInstance());
                }
            }
            catch
            {
            }
            return null;
        }
		/// <summary>
		/// Returns all the available Plugins
		/// </summary>
		/// <returns>a <code>List<code> with <code>DownloadPlugin</code> Objects</returns>
        public static List<DownloadPlugin> GetAvailablePlugins()
        {
            // The path is relative to the current working directory. GetFiles throws if the folder
            // does not exist.
            String[] files = Directory.GetFiles(PLUGIN_PATH, "*.dll");
            var list = new List<DownloadPlugin>();
            foreach (String file in files)
            {
                DownloadPlugin dp = GetPlugin(file);
                if (dp != null)
                {
                    list.Add(dp);
                }
            }
            return list;

        }
		/// <summary>
		/// Loads the Plugins from the Setting-file
		/// </summary>
        public void Load()
        {
            XmlNodeList nodes = settings.getNodes("//osd/plugins/plugin");
            foreach (XmlNode n in nodes)
            {
                // A missing or non-boolean "active" attribute throws here and stops loading the
                // remaining entries.
                if (Boolean.Parse(n.Attributes["active"].Value))
                {
                    String pluginclassname = n.SelectSingleNode("plugin_name").InnerText;
                    // The file path is rebuilt from the stored class name, so the name must match
                    // the DLL file stem.
                    DownloadPlugin dp = GetPlugin(Path.Combine(PLUGIN_PATH, pluginclassname + ".dll"));
                    if (dp != null)
                    {
                        pluginList.Add(dp);
                    }
                }
            }
        }
		/// <summary>
		/// Saves the Plugins to the Setting file
		/// </summary>
        public void Save()
        {
            // The parent node must exist before plugin nodes are appended to it below.
            if (settings.getNode("osd/plugins") == null)
            {
                settings.createSelectNodes(settings.XmlDocument, "osd/plugins");
            }
            XmlNode n;
            XmlNodeList nodes;
            // Every plugin found in the folder gets a settings entry, even an inactive one, so the
            // settings list every installed plugin.
            List<DownloadPlugin> availPlugins = GetAvailablePlugins();
            foreach (DownloadPlugin dp in availPlugins)
            {
                String pluginPath = settings.getPluginNodePath(dp.PluginClassName);
                if (pluginPath.Length == 0)
                {
                    n = settings.XmlDocument.CreateElement("plugin");
                    n.AppendChild(settings.XmlDocument.CreateElement("plugin_name")).AppendChild(settings.XmlDocument.CreateTextNode(dp.PluginClassName));
                    settings.getNode("osd/plugins").AppendChild(n);
                }
            }

            // All entries are reset to inactive first, so only plugins still in the list end up
            // marked active. Without this, removed plugins would stay active on the next Load.
            nodes = settings.getNodes("osd/plugins/plugin");
            foreach (XmlNode node in nodes)
            {
                XmlElement el = (XmlElement)node;
                el.SetAttribute("active", Boolean.FalseString);
            }
            foreach (DownloadPlugin dp in pluginList)
            {
                String classname = dp.PluginClassName;
                n = null;
                nodes = settings.getNodes("osd/plugins/plugin");
                foreach (XmlNode nn in nodes)
                {
                    if (nn.SelectSingleNode("plugin_name").InnerText == classname)
                    {
                        n = nn;
                        break;
                    }
                }
                // A plugin in the list with no entry, for example one added from outside the
                // plugin folder, still gets its own entry here.
                if (n == null)
                {
                    n = settings.XmlDocument.CreateElement("plugin");
                    n.AppendChild(settings.XmlDocument.CreateElement("plugin_name")).AppendChild(settings.XmlDocument.CreateTextNode(classname));
                    settings.getNode("osd/plugins").AppendChild(n);
                }
                ((XmlElement)n).SetAttribute("active", Boolean.TrueString);
            }
            // Listeners are told only after the settings nodes are updated. This method does not
            // write the settings to disk itself.
            if (ReloadPlugins != null)
            {
                ReloadPlugins(this, null);
            }
        }
		/// <summary>
		/// This function will create an DownloadPlugin-Instance of the selected plugin and
		/// add this plugin to the List of used Plugins. If the plugin is already in the
		/// list it will ignore the click.
		/// </summary>
		/// <param name="filename"></param>
		/// <returns><code>true<code> on success</returns>
        public bool AddPlugin(String filename)
        {
            DownloadPlugin dp = GetPlugin(filename);
            // Duplicate detection relies on DownloadPlugin equality. Two separately loaded
            // instances of the same plugin count as equal only if the type defines equality.
            if ((dp != null) && (!pluginList.Contains(dp)))
            {
                pluginList.Add(dp);
                return true;
            }
            return false;
        }
		/// <summary>
		/// This function will create an DownloadPlugin-Instance of the selcted plugin and
		/// add this plugin to the List of used Plugins
		/// </summary>
		/// <param name="dp"></param>
		/// <returns><code>true<code> on success</returns>
        public bool AddPlugin(DownloadPlugin dp)
        {
            if (pluginList.Contains(dp))
            {
                return false;
            }
            pluginList.Add(dp);
            return true;
        }
		/// <summary>
		/// Constructs the path to the plugin and call's the AddPlugin function
		/// </summary>
		/// <param name="className">The Plugin's Class Name</param>
		/// <returns><code>true<code> on success</returns>
        public bool AddPluginByClassName(String className)
        {
            String plugPath = Path.Combine(PLUGIN_PATH, className + ".dll");
            return AddPlugin(plugPath);
        }

		public void RemovePluginByClassName(String className)
		{
			int index = -1;
			// Only the first plugin with a matching class name is removed. An unknown name leaves
			// the list unchanged.
			for (int i=0; i<pluginList.Count; i++)
			{
				if (pluginList[i].PluginClassName == className)
				{
					index = i;
					break;
				}
			}

			if (index == -1)
			{
				return;
			}
			pluginList.RemoveAt(index);
		}
		/// <summary>
		/// Adds all Plugins from a Collection to the List
		/// </summary>
		/// <param name="collection">A collection of Plugins</param>
        public void AddRange(IEnumerable<DownloadPlugin> collection)
        {
            // Unlike AddPlugin, this performs no duplicate check.
            pluginList.AddRange(collection);
        }
		/// <summary>
		/// Sets the List to the given collection
		/// </summary>
		/// <param name="collection">A collection of Plugins</param>
        public void SetPlugins(IEnumerable<DownloadPlugin> collection)
        {
            pluginList.Clear();
            // A null collection leaves the list empty rather than throwing.
            if (collection != null)
            {
                pluginList.AddRange(collection);
            }
        }
		/// <summary>
		/// Clears the List of Plugins
		/// </summary>
        public void Clear()
        {
            pluginList.Clear();
        }
    }
}
