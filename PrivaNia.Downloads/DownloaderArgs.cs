/*
 * Describes one download command: a remote URL plus either a string callback for ToMemory use, or
 * a final path, a temporary path and an optional callback for ToDisk use.
 */
using System;

namespace PrivaNia.Downloads
{
    public struct DownloaderArgs
    {
        public readonly Mode Mode;

        public readonly string RemoteURL;

        public readonly Action<string> OnSeparateDownloadFinishAction;
        public readonly Action OnSeparateDownloadFinishFileAction;

        public readonly string LocalFilePath;
        public readonly string TemporaryFilePath;

        /// <summary>
        /// Memory form: the file paths stay null, so temp file cleanup finds nothing.
        /// </summary>
        public DownloaderArgs(string remoteURL, Action<string> onSeparateDownloadFinishAction, Mode mode = Mode.ToMemory) : this()
        {
            Mode = mode;
            RemoteURL = remoteURL;
            OnSeparateDownloadFinishAction = onSeparateDownloadFinishAction;
        }

        /// <summary>
        /// Disk form without a per-file callback; the file is written to the temporary path and
        /// moved to the local path when complete.
        /// </summary>
        public DownloaderArgs(string localFilePath, string remoteURL, string temporaryFilePath, Mode mode = Mode.ToDisk) : this()
        {
            LocalFilePath = localFilePath;
            Mode = mode;
            RemoteURL = remoteURL;
            TemporaryFilePath = temporaryFilePath;
        }

        public DownloaderArgs(string localFilePath, string remoteURL, string temporaryFilePath, Action onSeparateDownloadFinishFileAction,  Mode mode = Mode.ToDisk) : this()
        {
            LocalFilePath = localFilePath;
            Mode = mode;
            RemoteURL = remoteURL;
            TemporaryFilePath = temporaryFilePath;
            OnSeparateDownloadFinishFileAction = onSeparateDownloadFinishFileAction;
        }
    }
}
