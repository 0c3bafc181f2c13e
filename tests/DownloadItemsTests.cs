using OSD.Program;
using Xunit;

namespace OSD.Tests
{
    public class DownloadItemsTests
    {
        [Fact]
        public void SavedQueueLoadsBackWithStatusesAndDetails()
        {
            // Every test starts with TestFolder.Enter, so the queue written here does not carry
            // into the other tests.
            TestFolder.Enter();
            DownloadItems items = new DownloadItems(Settings.getInstance());
            items.Add("http://uloz.to/1/a.zip", "heslo", "b.zip", "Popis souboru");
            items.Add(new DownloadItem("http://uloz.to/2/b.zip", DownloadItemStatus.Paused));
            items.Add(new DownloadItem("http://uloz.to/3/c.zip", DownloadItemStatus.Downloaded));
            items.Add(new DownloadItem("http://uloz.to/4/d.zip", DownloadItemStatus.Deleted));
            items.Add(new DownloadItem("http://uloz.to/5/e.zip", DownloadItemStatus.Failed));
            items.SaveList();

            // This uses a new Settings object instead of the shared instance. The list has to come
            // back from what SaveList stored.
            DownloadItems loaded = new DownloadItems(new Settings());
            loaded.LoadList();

            Assert.Equal(5, loaded.Count);
            Assert.Equal("http://uloz.to/1/a.zip", loaded[0].Url);
            Assert.Equal("heslo", loaded[0].Password);
            Assert.Equal("b.zip", loaded[0].NewFilename);
            Assert.Equal("Popis souboru", loaded[0].Description);
            // An item added from plain strings starts out Queued.
            Assert.Equal(DownloadItemStatus.Queued, loaded[0].Status);
            Assert.Equal(DownloadItemStatus.Paused, loaded[1].Status);
            Assert.Equal(DownloadItemStatus.Downloaded, loaded[2].Status);
            Assert.Equal(DownloadItemStatus.Deleted, loaded[3].Status);
            // A Failed item loads back as Queued, so it is tried again. An item saved without a
            // password loads with "" rather than null.
            Assert.Equal(DownloadItemStatus.Queued, loaded[4].Status);
            Assert.Equal("", loaded[4].Password);
        }
    }
}
