using System;

namespace OSD.PluginBase
{
    /// <summary>
    /// State of a download; the names of one state share one value.
    /// </summary>
    [Flags]
    public enum DownloadStatus
    {
        Stopped = 0,
        Inicializing = 1,
        ConnectingTo = Inicializing,
        RequestingPage = Inicializing,
        Transfering = 2,
        Downloading = Transfering,
        Complete = 4,
        Completed = Complete,
        Finished = Complete,
        Obsoleted = 8,
        Deleted = Obsoleted,
        Failed = 16,
        Error = Failed,
        Waiting = 32,
        CheckingMD5 = 64,
        TransferFailedDueToServerError = 128,
        CaptchaError = 256,
        Timeout = 512
    }

    public enum MethodType
    {
        Get,
        Post
    }
}
