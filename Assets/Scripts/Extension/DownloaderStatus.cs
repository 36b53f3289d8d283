/// <summary>
/// The state or the outcome of a content download, reported to the one who started it.
/// </summary>
public enum DownloaderStatus
{
    /// <summary>No status reported yet</summary>
    Invalid,
    /// <summary>The download has started and is running</summary>
    InProgress,
    /// <summary>Downloaded, or already on disk</summary>
    Success,
    /// <summary>The file could not be written or read</summary>
    FileNotFound,
    /// <summary>The server did not give the file</summary>
    WebException,
    /// <summary>No connection and nothing cached</summary>
    NotConnected,
    /// <summary>The user cancelled the download</summary>
    UserCancel,
    /// <summary>Waiting for other downloads to finish</summary>
    IsQueued
}
