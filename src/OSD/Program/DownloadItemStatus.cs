/*
 * Queue states of an item, separate from the plugin's DownloadStatus.
 */
namespace OSD.Program
{
    public enum DownloadItemStatus
    {
        Queued,
        Paused,
        Downloading,
        Downloaded,
        Deleted,
        Failed,
        Waiting
    }
}
