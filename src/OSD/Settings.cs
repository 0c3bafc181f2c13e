using System;
using System.IO;
using System.Xml;

namespace OSD
{
    /// <summary>
    /// The XML settings file (root "osd") in the working folder, shared by the program and its plugins.
    /// </summary>
    public class Settings
    {
        public const String SETTINGS_FILE = "osd.xml";
        private static Settings settings;
        private readonly XmlDocument xmlDocument = new XmlDocument();

        public Settings()
        {
            if (File.Exists(SETTINGS_FILE))
                xmlDocument.Load(SETTINGS_FILE);
            else
                xmlDocument.AppendChild(xmlDocument.CreateElement("osd"));
        }

        public static Settings getInstance()
        {
            if (settings == null)
            {
                settings = new Settings();
            }
            return settings;
        }

        public XmlDocument XmlDocument
        {
            get { return xmlDocument; }
        }

        public String getString(String path, String defaultValue)
        {
            XmlNode node = getNode(path);
            return node == null ? defaultValue : node.InnerText;
        }

        public void setString(String path, String value)
        {
            createSelectNodes(xmlDocument, path).InnerText = value;
        }

        /// <summary>
        /// Returns the path of the plugin's node, or "" when the plugin has none.
        /// </summary>
        public String getPluginNodePath(String pluginClassName)
        {
            String path = String.Format("osd/plugins/plugin[plugin_name='{0}']", pluginClassName);
            return getNode(path) == null ? "" : path;
        }

        public XmlNodeList getNodes(String path)
        {
            return xmlDocument.SelectNodes(path);
        }

        public XmlNode getNode(String path)
        {
            return xmlDocument.SelectSingleNode(path);
        }

        /// <summary>
        /// Selects the node of the path, creating each missing element on the way.
        /// </summary>
        public XmlNode createSelectNodes(XmlDocument document, String path)
        {
            XmlNode node = document;
            foreach (String name in path.Split('/'))
            {
                XmlNode child = node.SelectSingleNode(name);
                if (child == null)
                {
                    child = node.AppendChild(document.CreateElement(name.Split('[')[0]));
                }
                node = child;
            }
            return node;
        }

        public void Save()
        {
            xmlDocument.Save(SETTINGS_FILE);
        }
    }
}
