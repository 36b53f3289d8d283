/*
 * Adds a preload control to tiles so their content can be stored on disk before it is opened. The
 * control has three states shown by sprites: download when the content is missing, cancel while a
 * download runs, and trash when the content is cached. PreloadContent chooses among cancelling,
 * offering deletion, or starting the downloader that the subclass's GetDownloader returns. A
 * started downloader is registered in Downloads.DownloadStore under VrContentID, so
 * ResumePreloading can pick it up again when the tile is initialized or re-enabled.
 * MonitorDownloadCoroutine polls the downloader every frame and sets the final state. The class
 * also builds the web and local content and sound paths from BaseURL, the account or override ID,
 * ObjectID and VrContentID.
 */
using System.Collections;
using PrivaNia.Downloads;
using UnityEngine;
using UnityEngine.UI;

public abstract class VRContentTile : Tile
{
    /// <summary>
    /// SetUIAssets maps each state to a sprite and to the visibility of the progress fill.
    /// </summary>
    private enum PreloadingState
    {
        NotAvailable,
        InProgress,
        Available
    }

    /// <summary>
    /// Serializable so the three sprites can be assigned in the Inspector.
    /// </summary>
    [System.Serializable]
    private class Sprites
    {
        public Sprite DownloadSprite;
        public Sprite TrashSprite;
        public Sprite CancelSprite;
    }

    [SerializeField]
    private Button preloaderTrigger;

    [SerializeField]
    private Image preloaderImage;

    [SerializeField]
    private Sprites sprites;

    [SerializeField]
    private Image preloaderProgressSprite;

    /// <summary>
    /// When this is non-null, the tile is tracking a running download, and PreloadContent treats
    /// the press as a cancel request.
    /// </summary>
    private Downloader associatedDownloader;
    /// <summary>
    /// Kept so that a confirmed cancel can stop the monitor.
    /// </summary>
    private Coroutine preloaderCoroutine;

    public override void InitializeTile()
    {
        base.InitializeTile();
        ResumePreloading();
    }

    /// <summary>
    /// Unity stops a component's coroutines when its GameObject is deactivated, so the monitor is
    /// restarted here. Before the first InitializeTile this is skipped, because InitializeTile
    /// resumes preloading itself.
    /// </summary>
    private void OnEnable()
    {
        if (InitializedTile)
        {
            ResumePreloading();
        }
    }

    private void ResumePreloading()
    {
        preloaderProgressSprite.gameObject.SetActive(false);
        // Looks up a downloader that was registered under this content id, possibly by an earlier
        // tile instance.
        var resumedDownloader = Downloads.DownloadStore.GetByID(VrContentID);
        if (resumedDownloader != null)
        {
            if (!resumedDownloader.IsDone)
            {
                associatedDownloader = resumedDownloader;
                preloaderCoroutine = StartCoroutine(MonitorDownloadCoroutine());
                SetUIAssets(PreloadingState.InProgress);
                return;
            }
            // A finished downloader is removed from the store, and the state falls back to what
            // the cache holds.
            Downloads.DownloadStore.Denounce(resumedDownloader);
        }
        associatedDownloader = null;
        SetUIAssets(IsContentCached ? PreloadingState.Available : PreloadingState.NotAvailable);
    }

    /// <summary>
    /// With a tracked download, the press asks to cancel it; with cached content, it asks to delete
    /// it; otherwise it starts a download.
    /// </summary>
    public void PreloadContent()
    {
        if (associatedDownloader != null)
        {
            CancelPreload();
        }
        else if (IsContentCached)
        {
            // create text
            var languageManager = Master.Instance.LanguageManager;
            var window = InformationalWindow.CreateWindow(Description, languageManager.GetText("DeleteFile"), 0, 100);
            window.SetWindowHeaderColor(Manager<ColorManager>.Instance.MenuWindowColor);
            window.RemoveButtons();
            // Yes resets the control to the download state and deletes the files through the
            // subclass; No only closes the window.
            window.CreateButton(string.Empty, languageManager.GetText("yes"), () =>
            {
                SetUIAssets(PreloadingState.NotAvailable);
                preloaderTrigger.interactable = Settings.LastConnectionSuccessful;
                DeleteAssociatedFiles();
                window.CloseWindow();
            });
            window.CreateButton(string.Empty, languageManager.GetText("no"), window.CloseWindow);
        }
        else
        {
            // The subclasses shown here return null when every needed file is already on disk.
            associatedDownloader = GetDownloader();
            if (associatedDownloader != null)
            {
                // Registration under VrContentID is what lets ResumePreloading find this download
                // after the tile is disabled or re-created.
                Downloads.DownloadStore.Announce(associatedDownloader, VrContentID);
                // The monitor sets the InProgress state as its first step.
                preloaderCoroutine = StartCoroutine(MonitorDownloadCoroutine());
            }
            else if (!Settings.LastConnectionSuccessful)
            {
                SetUIAssets(PreloadingState.NotAvailable);
                ConnectionErrorWindow.CreateWindow();
            }
            else
            {
                ErrorWindow.CreateErrorWindow("Download failed", "The file might not be available on the server (yet).");
            }
        }
    }

    /// <summary>
    /// Asks for confirmation before cancelling; nothing changes unless Yes is chosen.
    /// </summary>
    protected void CancelPreload()
    {
        // create text
        var languageManager = Master.Instance.LanguageManager;
        var window = InformationalWindow.CreateWindow(Description, languageManager.GetText("CancelDownload"), 0, 100);
        window.SetWindowHeaderColor(Manager<ColorManager>.Instance.MenuWindowColor);
        window.RemoveButtons();
        window.CreateButton(string.Empty, languageManager.GetText("yes"), () =>
        {
            if (preloaderCoroutine != null)
            {
                StopCoroutine(preloaderCoroutine);
                preloaderCoroutine = null;
            }
            // The download may finish while the window is open, and the monitor then clears
            // associatedDownloader, so in that case only the window closes.
            if (associatedDownloader == null)
            {
                window.CloseWindow();
                return;
            }
            // Cancels the download, removes it from the store, and deletes any files the subclass
            // names before showing the download state.
            associatedDownloader.Cancel();
            Downloads.DownloadStore.Denounce(associatedDownloader);
            associatedDownloader = null;
            DeleteAssociatedFiles();
            window.CloseWindow();
            SetUIAssets(PreloadingState.NotAvailable);
        });
        window.CreateButton(string.Empty, languageManager.GetText("no"), window.CloseWindow);
    }

    /// <summary>
    /// Copies CombinedNormalizedProgress into the radial fill once per frame until IsDone, then
    /// sets the final state.
    /// </summary>
    private IEnumerator MonitorDownloadCoroutine()
    {
        SetUIAssets(PreloadingState.InProgress);
        while (!associatedDownloader.IsDone)
        {
            if (preloaderProgressSprite.gameObject != null)
            {
                preloaderProgressSprite.fillAmount = associatedDownloader.CombinedNormalizedProgress;
            }
           
            yield return null;
        }

        // An empty ErrorMessage counts as success, and the state then comes from IsContentCached,
        // so Available needs every required file on disk.
        if (string.IsNullOrEmpty(associatedDownloader.ErrorMessage))
        {
            SetUIAssets(IsContentCached ? PreloadingState.Available : PreloadingState.NotAvailable);
        }
        else
        {
            SetUIAssets(PreloadingState.NotAvailable);
            if (!Settings.LastConnectionSuccessful)
            {
                ConnectionErrorWindow.CreateWindow();
            }
            else
            {
                ErrorWindow.CreateErrorWindow("Download Error", "The download might not be available (yet).");
            }
            associatedDownloader = null;
        }
        // Both fields are cleared so the next PreloadContent starts fresh instead of cancelling.
        // The finished downloader stays in the store until ResumePreloading or a cancel removes
        // it.
        preloaderCoroutine = null;
        associatedDownloader = null;
    }

    protected abstract void DeleteAssociatedFiles();

    /// <summary>
    /// Only NotAvailable sets the trigger's interactable flag, making it follow the last connection
    /// result; the other states leave it unchanged.
    /// </summary>
    private void SetUIAssets(PreloadingState state)
    {
        switch (state)
        {
            case PreloadingState.NotAvailable:
                preloaderTrigger.interactable = Settings.LastConnectionSuccessful;
                preloaderImage.sprite = sprites.DownloadSprite;
                preloaderProgressSprite.gameObject.SetActive(false);
                break;

            case PreloadingState.InProgress:
                preloaderImage.sprite = sprites.CancelSprite;
                preloaderProgressSprite.gameObject.SetActive(true);
                break;

            case PreloadingState.Available:
                preloaderImage.sprite = sprites.TrashSprite;
                preloaderProgressSprite.gameObject.SetActive(false);
                break;
        }
    }

    /// <summary>
    /// With BaseURL B, account A, ObjectID 12 and VrContentID 345 this gives B + "A/12/345". A
    /// non-empty OverrideID takes the place of the account GUID.
    /// </summary>
    public override string WebURL
    {
        get
        {
            return string.Format("{0}{1}/{2}/{3}", Manager<Settings>.Instance.BaseURL,
                string.IsNullOrEmpty(OverrideID) ? Manager<Settings>.Instance.AccountGUID : OverrideID, ObjectID,
                VrContentID);
        }
    }

    /// <summary>
    /// Gives persistentDataPath + "/12/345" with no extension; subclasses add suffixes and
    /// extensions.
    /// </summary>
    public override string LocalURL
    {
        get { return string.Format("{0}/{1}/{2}", Application.persistentDataPath, ObjectID, VrContentID); }
    }

    /// <summary>
    /// The Object layer repeats ObjectID, giving ".../12/sound_object_12.mp3". The VrContent layer
    /// gives ".../12/sound_vrimage_345.mp3". Every other layer returns an empty string.
    /// </summary>
    public override string WebSoundURL
    {
        get
        {
            switch (SoundLayer)
            {
                case SoundEngine.SoundLayer.Object:
                    return string.Format("{0}{1}/{2}/sound_object_{2}.mp3", Manager<Settings>.Instance.BaseURL,
                        string.IsNullOrEmpty(OverrideID) ? Manager<Settings>.Instance.AccountGUID : OverrideID, ObjectID);
                case SoundEngine.SoundLayer.VrContent:
                    return string.Format("{0}{1}/{2}/sound_vrimage_{3}.mp3",
                        Manager<Settings>.Instance.BaseURL,
                        string.IsNullOrEmpty(OverrideID) ? Manager<Settings>.Instance.AccountGUID : OverrideID,
                        ObjectID, VrContentID);
                case SoundEngine.SoundLayer.VrVideo:
                case SoundEngine.SoundLayer.None:
                    return string.Empty;
                default:
                    return string.Empty;
            }
        }
    }

    /// <summary>
    /// Mirrors WebSoundURL under persistentDataPath, with the same file names for each layer.
    /// </summary>
    public override string LocalSoundURL
    {
        get
        {
            switch (SoundLayer)
            {
                case SoundEngine.SoundLayer.Object:
                    return string.Format("{0}/{1}/sound_object_{1}.mp3", Application.persistentDataPath, ObjectID);
                case SoundEngine.SoundLayer.VrContent:
                    return string.Format("{0}/{1}/sound_vrimage_{2}.mp3", Application.persistentDataPath, ObjectID,
                        VrContentID);
                case SoundEngine.SoundLayer.VrVideo:
                case SoundEngine.SoundLayer.None:
                    return string.Empty;
                default:
                    return string.Empty;
            }
        }
    }

    public abstract bool IsContentCached { get; }

    public abstract Downloader GetDownloader();
}
