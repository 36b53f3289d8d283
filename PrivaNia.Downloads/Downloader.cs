/*
 * Runs a list of download commands one after another, each either saving a file to disk through a
 * temporary path or fetching a string into memory. New builds an instance under a static mutex,
 * registers it in a shared static list and starts the first command; each completion handler then
 * advances Current and starts the next command until all are done. Progress events feed
 * CurrentProgress, from which the combined progress is computed. Finish runs the finish callback
 * when asked, records the error, marks the instance done, drops it from the list and deletes the
 * temp file.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Collections.Generic;
using System.ComponentModel;

namespace PrivaNia.Downloads
{
    public class Downloader
    {
        /// <summary>
        /// Receives the invariant-formatted local time, the message already prefixed with the
        /// downloader ID, and its severity.
        /// </summary>
        public delegate void DebuggingCallback(string time, string message, DownloaderLogType logType);

        /// <summary>
        /// Shared by all instances; Debug.Log raises it for every log line.
        /// </summary>
        public static DebuggingCallback OnDebug;
        /// <summary>
        /// Holds instances that have started and not yet reached Finish, so CancelAll can reach
        /// them.
        /// </summary>
        private static readonly List<Downloader> Downloaders = new List<Downloader>();
        /// <summary>
        /// Serializes New so that ID assignment, list registration and the first Start of different
        /// callers don't interleave.
        /// </summary>
        private static Mutex initializationMutex = new Mutex();

        private DateTime lastUpdate;
        private long lastBytes;

        /// <summary>
        /// Client of the command in flight; Cancel uses it, and Finish disposes it and sets it to
        /// null.
        /// </summary>
        private WebClient client;

        /// <summary>
        /// Command currently being run; the completion handlers read its paths and callbacks.
        /// </summary>
        private DownloaderArgs ActiveCommand;

        private Downloader()
        {
        }

        public bool IsDone { get; private set; }
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Percentage from 0 to 100 of the active command, reset to 0 when a command completes.
        /// </summary>
        public int CurrentProgress { get; private set; }

        public int DownloadCount { get; private set; }
        /// <summary>
        /// Zero-based index of the command in progress; it equals DownloadCount once all commands
        /// are done.
        /// </summary>
        public int Current { get; private set; }

        private DownloaderArgs[] Commands { get; set; }
        private int ID { get; set; }

        /// <summary>
        /// Set by Cancel; the file completion handler treats it like a cancelled download.
        /// </summary>
        private bool cancelFlag;

        /// <summary>
        /// When true, the first failed command ends the run; when false, the failure is reported
        /// and the next command starts.
        /// </summary>
        private bool CancelExecutionOnError { get; set; }

        public int CombinedProgress => Convert.ToInt32(CombinedNormalizedProgress * 100);
        /// <summary>
        /// Finished commands count as whole shares and the active one as a partial share: with 4
        /// commands, Current 1 and CurrentProgress 50, this gives 0.25 + 12.5 * 0.01 = 0.375, and
        /// CombinedProgress 38.
        /// </summary>
        public float CombinedNormalizedProgress
        {
            get
            {
                float singleDownloadProgress = (1f / DownloadCount) * Current;
                float activeFileProgress = (float) CurrentProgress / DownloadCount;

                return singleDownloadProgress + (activeFileProgress * 0.01f);
            }
        }

        public Action<string> OnErrorAction { get; set; }
        public Action OnFinishAction { get; set; }

        /// <summary>
        /// Next ID to hand out; incremented under the mutex for each new downloader.
        /// </summary>
        private static int Index { get; set; }

        public static void CancelAll()
        {
            Downloaders.ForEach(downloader =>
            {
                if (!downloader.IsDone)
                {
                    downloader.Cancel();
                }
            });
        }

        /// <summary>
        /// Passes false for cancelExecutionOnError, so a failing command doesn't stop the remaining
        /// ones.
        /// </summary>
        public static Downloader New(Action onFinishAction, Action<string> onErrorAction,  params DownloaderArgs[] args)
        {
            return New(onFinishAction, onErrorAction, false, args);
        }

        public static Downloader New(Action onFinishAction, Action<string> onErrorAction, bool cancelExecutionOnError = true, params DownloaderArgs[] args)
        {
            // Released in finally so that an exception from Start, such as for an empty or null
            // command list, doesn't leave the mutex held.
            initializationMutex.WaitOne();
            
            // Build new downloaders
            Downloader downloader = new Downloader()
            {
                OnFinishAction = onFinishAction,
                OnErrorAction = onErrorAction,
                CancelExecutionOnError = cancelExecutionOnError,
                Commands = args,
                ID=Index++
            };

            Downloaders.Add(downloader);

            downloader.Log("Starting downloader");
            try
            {
                downloader.Start();
            }
            finally
            {
                initializationMutex.ReleaseMutex();
            }
            return downloader;
        }

        /// <summary>
        /// Ends a ToDisk command: cancellation ends the run with the finish callback, an error is
        /// reported and its temp file deleted, and success moves the temp file into place; unless
        /// the run stops on error, the next command then starts.
        /// </summary>
        private void ClientOnDownloadFileCompleted(object sender, AsyncCompletedEventArgs asyncCompletedEventArgs)
        {
            if (asyncCompletedEventArgs.Cancelled || cancelFlag)
            {
                Log("Download cancelled.");
                Finish(true);
            }
            else
            {
                if (asyncCompletedEventArgs.Error != null)
                {
                    string error = asyncCompletedEventArgs.Error.Message;
                    Log(error, DownloaderLogType.Error);

                    OnErrorAction?.Invoke(error);

                    RemoveTempFile();

                    if (CancelExecutionOnError)
                    {
                        Finish(false, error);
                        return;
                    }
                }
                else
                {
                    // Creates the target's parent directory and removes an existing target, since
                    // File.Move won't overwrite it.
                    var localDirectory = new FileInfo(ActiveCommand.LocalFilePath).DirectoryName;
                    
                    if(localDirectory != null)
                        Directory.CreateDirectory(localDirectory);

                    if(File.Exists(ActiveCommand.LocalFilePath))
                        File.Delete(ActiveCommand.LocalFilePath);

                    File.Move(ActiveCommand.TemporaryFilePath, ActiveCommand.LocalFilePath);
                }

                Log("Singular download finished (ToDisk).");
                ActiveCommand.OnSeparateDownloadFinishFileAction?.Invoke();

                // Advancing Current before the check makes the last command's completion reach
                // Finish instead of indexing past Commands.
                Current++;
                CurrentProgress = 0;
                
                if (Current == DownloadCount)
                {
                    Log("All downloads finished.");
                    Finish(true);
                }
                else
                    Start(Current);
            }
        }

        /// <summary>
        /// Mirrors the file handler for ToMemory commands; on a tolerated error the per-command
        /// callback receives null instead of a result.
        /// </summary>
        private void ClientOnDownloadStringCompleted(object sender, DownloadStringCompletedEventArgs downloadStringCompletedEventArgs)
        {
            if (downloadStringCompletedEventArgs.Cancelled)
            {
                Log("Download cancelled.");
                Finish(true);
            }
            else
            {
                if (downloadStringCompletedEventArgs.Error != null)
                {
                    string error = downloadStringCompletedEventArgs.Error.Message;
                    Log(error, DownloaderLogType.Error);

                    OnErrorAction?.Invoke(error);
                    
                    if (CancelExecutionOnError)
                    {
                        Finish(false, error);
                        return;
                    }
                }

                Log("Singular download finished (ToMemory).");
                ActiveCommand.OnSeparateDownloadFinishAction?.Invoke(downloadStringCompletedEventArgs.Error == null ? downloadStringCompletedEventArgs.Result : null);

                Current++;
                CurrentProgress = 0;

                if (Current == DownloadCount)
                {
                    Log("All downloads finished.");
                    Finish(true);
                }
                else
                    Start(Current);
            }
        }

        private void ClientOnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs args)
        {
            CurrentProgress = args.ProgressPercentage;
        }

        /// <summary>
        /// Requires at least one command. DownloadCount and Current are reset on each call, then
        /// the client's events are hooked and the async transfer begins; the completion handler
        /// calls Start again with the next index.
        /// </summary>
        private void Start(int activeIndex = 0)
        {
            DownloadCount = Commands.Length;
            Current = activeIndex;
            
            Log($"Download {Current + 1} from {DownloadCount}");

            ActiveCommand = Commands[activeIndex];

            using (WebClient client = this.client = new WebClient())
            {
                client.DownloadProgressChanged += ClientOnDownloadProgressChanged;
                client.DownloadFileCompleted += ClientOnDownloadFileCompleted;
                client.DownloadStringCompleted += ClientOnDownloadStringCompleted;

                switch (ActiveCommand.Mode)
                {

                    case Mode.ToDisk:
                        client.DownloadFileAsync(new Uri(ActiveCommand.RemoteURL), ActiveCommand.TemporaryFilePath);
                        break;

                    case Mode.ToMemory:
                        client.DownloadStringAsync(new Uri(ActiveCommand.RemoteURL));
                        break;
                }

            }
        }

        /// <summary>
        /// executeFinishAction is false only when an error stops the run, after OnErrorAction has
        /// already run; success and cancellation leave ErrorMessage empty.
        /// </summary>
        private void Finish(bool executeFinishAction, string error = "")
        {
            if(executeFinishAction)
                OnFinishAction?.Invoke();

            client.Dispose();

            ErrorMessage = error;
            IsDone = true;
            // Removal keeps CancelAll from touching finished downloaders.
            Downloaders.Remove(this);

            RemoveTempFile();
            client = null;
        }

        /// <summary>
        /// For ToMemory commands TemporaryFilePath is null, and File.Exists returns false for null,
        /// so nothing is deleted.
        /// </summary>
        private void RemoveTempFile()
        {
            if(File.Exists(ActiveCommand.TemporaryFilePath))
                File.Delete(ActiveCommand.TemporaryFilePath);
        }


        /// <summary>
        /// The ID prefix tells concurrent downloaders apart in the shared OnDebug stream.
        /// </summary>
        private void Log(string message, DownloaderLogType logType = DownloaderLogType.Log)
        {
            Debug.Log($"[Downloader {ID}] {message}", logType);
        }

        /// <summary>
        /// cancelFlag lets the file completion handler treat the run as cancelled even when its
        /// event doesn't report cancellation; after Finish the client is null, so only the flag is
        /// set.
        /// </summary>
        public void Cancel()
        {
            cancelFlag = true;
            client?.CancelAsync();
        }
    }
}
