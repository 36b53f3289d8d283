/*
 * Forwards timestamped log messages to Downloader.OnDebug, formatting the time with invariant
 * culture; nothing happens without subscribers.
 */
using System;
using System.Globalization;

namespace PrivaNia.Downloads
{
    static class Debug
    {
        public static void Log(string value, DownloaderLogType logType = DownloaderLogType.Log)
        {
            Downloader.OnDebug?.Invoke(DateTime.Now.ToString(CultureInfo.InvariantCulture), value, logType);
        }
    }
}
