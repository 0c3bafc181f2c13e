using System.Linq;
using OSD.PluginBase;
using OSD.Program;
using Xunit;

namespace OSD.Tests
{
    public class PluginsTests
    {
        [Fact]
        public void LoadTakesTheActivePluginsAndEachLinkGoesToItsPlugin()
        {
            TestFolder.Enter();
            Plugins plugins = Plugins.GetInstance();

            // By default exactly these two plugins are active, in this order.
            Assert.Equal(new[] { "UlozTo.DownloadPlugin", "RapidshareCom.DownloadPlugin" }, plugins.Select(p => p.PluginClassName));

            Download download = plugins.GetDownloadFor("http://rapidshare.com/files/123/a.zip");
            Assert.Equal("RapidshareCom.DownloadPlugin", download.Parrent.PluginClassName);
            Assert.Equal("http://rapidshare.com/files/123/a.zip", download.Url);
            Assert.Equal("UlozTo.DownloadPlugin", plugins.GetDownloadFor("http://www.uloz.to/123/a.zip").Parrent.PluginClassName);

            Assert.True(plugins.isPluginFor("http://uloz.to/123/a.zip"));
            Assert.False(plugins.isPluginFor("http://example.com/files/123/a.zip"));
            // A link with no plugin gives null here rather than an exception.
            Assert.Null(plugins.GetDownloadFor("http://example.com/files/123/a.zip"));
        }
    }
}
