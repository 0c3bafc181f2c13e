using System;
using System.IO;
using System.Xml;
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
            }
            Plugins.GetInstance().Clear();
            Plugins.GetInstance().Load();
            XmlNode files = Settings.getInstance().getNode("osd/files");
            if (files != null)
                files.ParentNode.RemoveChild(files);
        }
    }
}
