/*
 * Severity levels attached to each message passed to Downloader.OnDebug.
 */
namespace PrivaNia.Downloads
{
    public enum DownloaderLogType
    {
        Log,
        Warning,
        Error
    }
}
