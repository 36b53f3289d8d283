/*
 * Drives the VR panorama viewer: it loads a tile's still image or video onto two eye sphere
 * renderers, switches between tiles, and tears everything down when returning to the menu.
 * NextPanorama, PreviousPanorama and WarpToPanorama start coroutines that pick a tile and hand it
 * to LoadVRImageContent or LoadVRVideoContent. Both loaders run one sequence: ResetForLoading, an
 * optional download through DownloadContent that reports back through callbacks, a fade to black,
 * texture or video setup, FinishUpLoading, and a fade back in. The isSwitching, IsLoadingContent
 * and cancelFlag fields are the shared state that blocks overlapping switches and lets
 * ReturnToMenu abort a running download. RevertMode and ClearPanorama undo the loaders' work and
 * restore the placeholder texture.
 */
using System;
using UnityEngine;
using System.Collections;
using System.IO;
using PrivaNia.Downloads;
using ZenvoDex.Analytics;
using UnityEngine.UI;

/// <summary>
/// This class manages the panorama things in general, so loading and destroying panoramas, blending them and so on
/// does not support multiple instances, if it gets necessary, i guess you have to fork this class
/// </summary>
public class PanoramaManager : Manager<PanoramaManager>
{
    /// <summary>
    /// Parent of the eye spheres; SetSphereRotation turns it so the tile's focus angle faces the
    /// viewer, and RevertMode resets it to identity.
    /// </summary>
    public GameObject SphereParent;

    /// <summary>
    /// Selects which eye renderer SetPanorama writes to; Both is used for monoscopic images that
    /// share one texture.
    /// </summary>
    public enum RenderSide
    {
        Left,
        Right,
        Both
    }

    /// <summary>
    /// Eye renderers whose material main texture holds the panorama.
    /// </summary>
    [SerializeField] private Renderer leftEye;
    [SerializeField] private Renderer rightEye;
    [SerializeField] private GameObject panoramaUI;
    [SerializeField] private CanvasGroup overlayUIGroup;

    //normal buttons
    [SerializeField] private PanoramaSwitch nextPanorama;
    [SerializeField] private PanoramaSwitch previousPanorama;
    [SerializeField] private GameObject home;

    //tablet buttons
    [SerializeField] private PanoramaSwitch nextPanoramaTablet;
    [SerializeField] private PanoramaSwitch previousPanoramaTablet;
    [SerializeField] private GameObject homeTablet;
    /// <summary>
    /// Cached in Start, so the loaders and RevertMode depend on Start having run first.
    /// </summary>
    private VRLoadingScreenManager vrLoadingScreenManager;

    //it should never be null since it's inserted by scriptable object
    [SerializeField] private Material videoMaterial;
    /// <summary>
    /// Shown whenever no panorama is loaded; ClearPanorama tells it apart from loaded textures by
    /// native texture pointer and never destroys it.
    /// </summary>
    [SerializeField] private Texture2D placeholderTexture;

    /// <summary>
    /// Assigned only in FinishUpLoading, after a load completes; the next, previous and warp
    /// coroutines do nothing while it is null, so the first tile has to be loaded by calling a
    /// loader directly.
    /// </summary>
    private Tile currentTile;

    /// <summary>
    /// True from the start of a load until the fade-in ends; RevertMode also clears it.
    /// </summary>
    public bool IsLoadingContent { get; private set; }

    /// <summary>
    /// Raised by ReturnToMenu and cleared by ResetForLoading; DownloadContent polls it every frame
    /// and the loaders check it once the download coroutine ends.
    /// </summary>
    private bool cancelFlag;
    /// <summary>
    /// Blocks a second switch while one runs; set by ResetForLoading and the switch coroutines,
    /// cleared by FinishUpLoading, the end of each switch coroutine and RevertMode.
    /// </summary>
    public bool isSwitching;

    /// <summary>
    /// Hides the base Start with new; subscribes to camera mode changes so the tablet home button
    /// follows the screen mode.
    /// </summary>
    public new void Start()
    {
        vrLoadingScreenManager = Manager<VRLoadingScreenManager>.Instance;
        CameraSwitcher.OnSwitch += OnCameraSwitch;
    }

    /// <summary>
    /// deletes memory of old panoramas
    /// </summary>
    public void ClearPanorama()
    {
        // Any video is unloaded before the eye textures are touched.
        Manager<VideoManager>.Instance.Unload();
        if (VideoMaterialMode)
            VideoMaterialMode = false;

        // Without a placeholder the method stops here and the current textures stay on the eyes.
        if (placeholderTexture == null)
        {
            Debug.LogError("Default Placeholder Texture is null");
            return;
        }

        // Panorama textures are created fresh by each LoadPanorama call, so they are destroyed
        // here to free memory, while the placeholder is kept.
        if (leftEye.material.mainTexture != null &&
            leftEye.material.mainTexture.GetNativeTexturePtr() != placeholderTexture.GetNativeTexturePtr())
        {
            Destroy(leftEye.material.mainTexture);
        }

        if (rightEye.material.mainTexture != null &&
            rightEye.material.mainTexture.GetNativeTexturePtr() != placeholderTexture.GetNativeTexturePtr())
        {
            Destroy(rightEye.material.mainTexture);
        }

        // Both eyes end up showing the same placeholder.
        leftEye.material.mainTexture = rightEye.material.mainTexture = placeholderTexture;
    }

    /// <summary>
    /// Takes effect at the next ClearPanorama; the texture already on the eyes is not changed here.
    /// </summary>
    public void ChangePlaceHolderTexture(Texture2D newPlaceholder)
    {
        if (newPlaceholder == null)
        {
            Debug.LogError("The placeholder you try to insert is null");
        }
        placeholderTexture = newPlaceholder;
    }

    public GameObject PanoramaUI { get { return panoramaUI; } }

    /// <summary>
    /// loads next defined panorama
    /// </summary>
    [ContextMenu("Next Panorama")]
    public void NextPanorama()
    {
        // Ignored while a switch runs or while the object browser is open.
        if (isSwitching || Manager<ObjectBrowser>.Instance.IsBrowserActive)
            return;

        // Started through Master.Instance; the load coroutines it nests are started on this
        // component.
        Master.Instance.StartCoroutine(NextPanoramaSwitch());
    }

    /// <summary>
    /// Asks the tile manager for the tile after currentTile and loads it with the loader that
    /// matches its type; a neighbour that is not a VRContentTile becomes null through the cast and
    /// is only logged.
    /// </summary>
    IEnumerator NextPanoramaSwitch()
    {
        if(currentTile != null)
        {
            VRContentTile nextTile = Master.Instance.TileManager.GetNextTile(currentTile) as VRContentTile;
            isSwitching = true;
 
            if(nextTile != null && nextTile != currentTile)
            {
                // Video tiles go to the video loader, every other content tile to the image
                // loader.
                if(nextTile is VRVideoTile)
                {
                    yield return StartCoroutine(LoadVRVideoContent(nextTile as VRVideoTile));
                }
                else
                {
                    yield return StartCoroutine(LoadVRImageContent(nextTile as VRImageTile));
                }
            }
            else if(nextTile == null)
            {
                Debug.LogError("The nextTile is null");
            }
            else if(currentTile == nextTile)
            {
                Debug.LogWarning("Current tile was next tile");
            }
            // Reached on each branch once the nested load coroutine has returned.
            isSwitching = false;
        }
        else
        {
            Debug.LogError("The currentTile is null, can't set next");
        }
    }
    
    public void ReturnToMenu()
    {
        if (CurrentTile != null)
        {
            // Analytics are recorded only when a tile has been shown; Escape pressed this frame
            // marks the exit as the hardware back button, otherwise as the UI button.
            Manager<AnalyticsManager>.Instance.VRImageEnd(Input.GetKeyDown(KeyCode.Escape) ? ImageExitMode.BackHardwareButton : ImageExitMode.BackUIButton);
        }

        // Makes a running DownloadContent report UserCancel, and makes the loaders stop after
        // their wait for the download.
        cancelFlag = true;
        RevertMode();
    }

    public void PreviousPanorama()
    {
        // Unlike NextPanorama this does not check the object browser, and the coroutine runs on
        // this component.
        if (isSwitching)
            return;

        StartCoroutine(PreviousPanoramaSwitch());
    }

    public void WarpToPanorama(Tile tile, ImageExitMode vrImageExitMode)
    {
        if (isSwitching)
        {
            return;
        }

        // Ends analytics for the shown tile with the caller's exit mode, passing the target tile's
        // content ID.
        if (CurrentTile != null && tile != null)
        {
            Manager<AnalyticsManager>.Instance.VRImageEnd(vrImageExitMode, tile.VrContentID);
        }

        StartCoroutine(WarpCoroutine(tile));
    }

    /// <summary>
    /// Does nothing before a first tile is loaded; otherwise it dispatches on tile type like the
    /// next and previous switches, without comparing against the current tile.
    /// </summary>
    IEnumerator WarpCoroutine(Tile tile)
    {
        if (currentTile != null)
        {
            isSwitching = true;
            VRVideoTile videoTile = tile as VRVideoTile;
            if (videoTile != null)
            {
                yield return StartCoroutine(LoadVRVideoContent(videoTile));
            }
            else
            {
                yield return StartCoroutine(LoadVRImageContent(tile as VRImageTile));
            }
            isSwitching = false;
        }
    }

    /// <summary>
    /// Mirrors NextPanoramaSwitch with GetPreviousTile; a previous tile equal to the current one is
    /// skipped without a log entry.
    /// </summary>
    IEnumerator PreviousPanoramaSwitch()
    {
        if (currentTile != null)
        {
            VRContentTile previousTile = Master.Instance.TileManager.GetPreviousTile(currentTile) as VRContentTile;
            isSwitching = true;

            if (previousTile != null && previousTile != currentTile)
            {
                if (previousTile is VRVideoTile)
                {
                    yield return StartCoroutine(LoadVRVideoContent(previousTile as VRVideoTile));
                }
                else
                {
                    yield return StartCoroutine(LoadVRImageContent(previousTile as VRImageTile));
                }
            }
            else if (previousTile == null)
            {
                Debug.LogError("The previousTile is null");
            }
            isSwitching = false;
        }
        else
        {
            Debug.LogError("The currentTile is null, can't set previous");
        }
    }

    /// <summary>
    /// Loads an image tile: hides the eyes, downloads the content when it is not cached, fades to
    /// black with the tile description, puts the texture on the spheres and fades back. It must run
    /// as a coroutine, since it yields for the download, the fades and two fixed waits.
    /// </summary>
    public IEnumerator LoadVRImageContent(VRImageTile vrImageTile)
    {
        // Runs first so a cancel left over from an earlier session does not abort this load.
        ResetForLoading();

        // Switch buttons are pointed at the new tile's neighbours before loading starts.
        UpdateVRButtons(vrImageTile);

        Manager<MainUI>.Instance.BlockedSwitch = true;
        IsLoadingContent = true;

        leftEye.gameObject.SetActive(false);
        rightEye.gameObject.SetActive(false);

        VideoMaterialMode = false;
        if (!vrImageTile.IsContentCached)
        {
            // DownloadContent writes these two locals through the callbacks; Invalid means nothing
            // has been reported yet.
            DownloaderStatus downloadStatus = DownloaderStatus.Invalid;
            bool downloadStarted = false;
            Coroutine downloadRoutine = StartCoroutine(DownloadContent(vrImageTile,
                s => { downloadStatus = s; },
                x => { downloadStarted = x; })
            );
            // Waits until DownloadContent says a download began or reports success; every branch
            // of DownloadContent sets one of the two before its first yield, so this loop normally
            // passes straight through.
            while ((downloadStarted == false) && downloadStatus != DownloaderStatus.Success)
                yield return null;
            // NotConnected is the only status other than InProgress and Success that can arrive
            // this early; it goes to the error handling and the load ends.
            if (downloadStatus != DownloaderStatus.InProgress && downloadStatus != DownloaderStatus.Success)
            {
                CatchInSuccessfulDownload(downloadStatus);
                yield break;
            }
            // While the download runs, the menu canvas is hidden and the spheres and panorama UI
            // are shown, so the wait happens in the panorama view where DownloadContent drives the
            // loading circle.
            Manager<MainUI>.Instance.UICanvas.gameObject.SetActive(false);
            vrLoadingScreenManager.SetMainUILoadingScreenActive(false);
            leftEye.gameObject.SetActive(true);
            rightEye.gameObject.SetActive(true);
            yield return StartCoroutine(Manager<MainUI>.Instance.PanoramaMode());
            PanoramaUI.SetActive(true);
            // After the download, a cancel leaves without error windows, since ReturnToMenu has
            // already reverted the mode.
            yield return downloadRoutine;
            if (cancelFlag)
                yield break;
            // A downloader that finished with an error message reports WebException here.
            if (downloadStatus != DownloaderStatus.Success)
            {
                CatchInSuccessfulDownload(downloadStatus);
                yield break;
            }
        }
        else if (Manager<MainUI>.Instance.UICanvas.gameObject.activeInHierarchy)
        {
            // Content is cached: the loading screen goes onto the main UI only when the menu
            // canvas is still showing.
            vrLoadingScreenManager.SetMainUILoadingScreenActive(true);
        }
        else
        {
            vrLoadingScreenManager.SetMainUILoadingScreenActive(false);
        }

        vrLoadingScreenManager.SetDescription(vrImageTile.Description);
        vrLoadingScreenManager.FadeDescription(true);
        vrLoadingScreenManager.SetLoadingCircleVisibility(false);
        // Overlay buttons stay locked until the fade-in has ended.
        overlayUIGroup.interactable = false;
        yield return StartCoroutine(vrLoadingScreenManager.FadeBlackScreen(true));
        yield return StartCoroutine(Manager<MainUI>.Instance.PanoramaMode());
        // Short fixed pause before the menu canvas is hidden.
        yield return new WaitForSeconds(0.2f);
        Manager<MainUI>.Instance.UICanvas.gameObject.SetActive(false);
        vrLoadingScreenManager.SetMainUILoadingScreenActive(false);
        PanoramaUI.SetActive(true);
        leftEye.gameObject.SetActive(true);
        rightEye.gameObject.SetActive(true);

        // Rotation is set before the texture, so the first visible frame already faces the focus
        // angle.
        SetSphereRotation(vrImageTile.FocusAngle);
        // LoadPanorama reads the image files from disk synchronously within this frame.
        LoadPanorama(vrImageTile);
        SoundEngine.Instance.PlaySound(vrImageTile);
        // Makes the tile current, which clears isSwitching so the switch buttons work again.
        FinishUpLoading(vrImageTile);
        yield return StartCoroutine(vrLoadingScreenManager.FadeBlackScreen(false));
        yield return new WaitForSeconds(0.5f);
        Manager<MainUI>.Instance.BlockedSwitch = false;
        IsLoadingContent = false;
        // Once the description has faded out, the loading screen parent is hidden.
        VRLoadingScreenManager.OnDescriptionFadeOut += () =>
        {
            vrLoadingScreenManager.SetParentActive(false);
        };
        vrLoadingScreenManager.FadeDescription(false);
        overlayUIGroup.interactable = true;
    }

    /// <summary>
    /// Returns to the menu, then shows a window for the failure; UserCancel shows nothing, and any
    /// status not listed, including Invalid, InProgress and Success, throws.
    /// </summary>
    private void CatchInSuccessfulDownload(DownloaderStatus downloadStatus)
    {
        RevertMode();
        switch (downloadStatus)
        {
            case DownloaderStatus.FileNotFound:
                ErrorWindow.CreateErrorWindow("Download Error", "An error occurred with the file.", WindowCode.DiskIOError, 100);
                break;
            case DownloaderStatus.WebException:
                ErrorWindow.CreateErrorWindow("Download Error", "The file might not be available (yet).", WindowCode.CantDownloadContent, 100);
                break;
            case DownloaderStatus.NotConnected:
                ConnectionErrorWindow.CreateWindow();
                break;
            case DownloaderStatus.UserCancel:
                //Do nothing here
                break;
            case DownloaderStatus.IsQueued:
                InformationalWindow.CreateWindow(
                    "Download queued",
                    "The download is now queued, as too many downloads are in progress.",
                    WindowCode.CantDownloadContent,
                    100);
                break;
            default:
                throw new Exception("Expected different value for downloadStatus");
        }
    }

    /// <summary>
    /// Undoes a panorama session: stops sound, hides the loading screen, restores the placeholder,
    /// resets UVs and returns to the object browser home or the main menu. It clears isSwitching
    /// and IsLoadingContent so a new switch can start, and resets the rotation set by
    /// SetSphereRotation.
    /// </summary>
    public void RevertMode()
    {
        SoundEngine.Instance.StopClip();
        SoundEngine.Instance.ClearPrevious();
        vrLoadingScreenManager.SetParentActive(false);
        ClearPanorama();
        Manager<UVChanger>.Instance.MonoUV();
        // From the object browser it returns to the browser's home view; otherwise the menu is
        // shown with switching blocked and the browser stopped.
        if (Manager<ObjectBrowser>.Instance.IsBrowserActive)
        {
            Manager<ObjectBrowser>.Instance.Home();
        }
        else
        {
            Manager<MainUI>.Instance.BlockedSwitch = true;
            Manager<MainUI>.Instance.MenuMode();
            Manager<ObjectBrowser>.Instance.StopObjectBrowser();
        }
        isSwitching = false;
        IsLoadingContent = false;

        SphereParent.transform.rotation = Quaternion.identity;
    }

    /// <summary>
    /// First step of both loaders: clears an earlier cancel, resets the loading screen to empty and
    /// transparent and activates it, sets isSwitching and removes the previous tile's hotspots.
    /// </summary>
    private void ResetForLoading()
    {
        cancelFlag = false;
        Manager<UVChanger>.Instance.MonoUV();
        vrLoadingScreenManager.SetCenterUICamera();
        vrLoadingScreenManager.SetLoadingCircleVisibility(false);
        vrLoadingScreenManager.SetLoadingCircleProgress(0);
        vrLoadingScreenManager.SetDescription(string.Empty);
        vrLoadingScreenManager.SetBlackScreenZeroAlpha();
        vrLoadingScreenManager.SetParentActive(true);
        isSwitching = true;
        Manager<HotspotManager>.Instance.RemoveActiveHotspots();
    }

    public void OnCameraSwitch(CameraSwitcher.CameraMode mode)
    {
        // in Single screen mode, the you should never be able to press the back button
        if (mode == CameraSwitcher.CameraMode.SingleScreen)
        {
            homeTablet.SetActive(false);
        }
        else
        {
            // In duo screen mode the tablet home button appears only when VR mode is supported and
            // more than one tile is active.
            homeTablet.SetActive(Settings.SupportVRMode && Master.Instance.TileManager.GetActiveTileList().Count > 1);
        }
    }

    private void UpdateVRButtons(Tile tile)
    {
        // Home buttons appear only when there is a menu to return to, meaning more than one active
        // tile; the tablet one also needs duo screen mode.
        home.SetActive(Settings.SupportVRMode && (Master.Instance.TileManager.GetActiveTileList().Count > 1));
        homeTablet.SetActive(CameraSwitcher.CurrentCameraMode == CameraSwitcher.CameraMode.DuoScreen && Settings.SupportVRMode && (Master.Instance.TileManager.GetActiveTileList().Count > 1));

        // With zero or one image tile the previous and next buttons are hidden; with two or more
        // each gets the neighbouring tile as target and its description as label.
        if (Master.Instance.TileManager.VRImageTileList.Count <= 1)
        {
            previousPanorama.gameObject.SetActive(false);
            nextPanorama.gameObject.SetActive(false);
            previousPanoramaTablet.gameObject.SetActive(false);
            nextPanoramaTablet.gameObject.SetActive(false);
        }
        else if (Master.Instance.TileManager.VRImageTileList.Count >= 2)
        {
            previousPanorama.gameObject.SetActive(true);
            nextPanorama.gameObject.SetActive(true);
            previousPanoramaTablet.gameObject.SetActive(true);
            nextPanoramaTablet.gameObject.SetActive(true);

            // A neighbour that is not a VRContentTile becomes null through the cast, which
            // SetDescription logs.
            VRContentTile previousTile = Master.Instance.TileManager.GetPreviousTile(tile) as VRContentTile;
            SetDescription(previousPanorama.DescriptionText, previousTile);
            previousPanorama.GetComponent<PanoramaSwitch>().TargetTile = previousTile;
            SetDescription(previousPanoramaTablet.DescriptionText, previousTile);
            previousPanoramaTablet.GetComponent<PanoramaSwitch>().TargetTile = previousTile;

            VRContentTile nextTile = Master.Instance.TileManager.GetNextTile(tile) as VRContentTile;
            SetDescription(nextPanorama.DescriptionText, nextTile);
            nextPanorama.GetComponent<PanoramaSwitch>().TargetTile = nextTile;
            SetDescription(nextPanoramaTablet.DescriptionText, nextTile);
            nextPanoramaTablet.GetComponent<PanoramaSwitch>().TargetTile = nextTile;
        }
    }

    /// <summary>
    /// Commits a finished load: stores the tile as current, spawns its hotspots, clears
    /// isSwitching, closes an open object browser and reports the start to analytics.
    /// </summary>
    private void FinishUpLoading(Tile tile)
    {
        currentTile = tile;
        Manager<HotspotManager>.Instance.SpawnHotspotsForTile(tile);
        isSwitching = false;
        if (Manager<ObjectBrowser>.Instance.IsBrowserActive)
        {
            Manager<ObjectBrowser>.Instance.DeactivateBrowser(false);
        }
        Manager<AnalyticsManager>.Instance.VRImageStart();
    }

    /// <summary>
    /// Reports through two callbacks instead of a return value: status gets the DownloaderStatus
    /// and downloadStarted turns true once the wait in VR can begin. When the last connection
    /// succeeded it reuses the downloader in DownloadStore for the tile's content ID, or creates
    /// and announces a new one, then updates the loading circle each frame until it is done.
    /// </summary>
    private IEnumerator DownloadContent(VRContentTile tile, Action<DownloaderStatus> status, Action <bool>downloadStarted)
    {
        // if we're not connected, we have already checked someway before that the tile is cached
        if (Settings.LastConnectionSuccessful)
        {
            Downloader downloader = Downloads.DownloadStore.GetByID(tile.VrContentID);

            // A finished downloader is replaced, so a later visit starts a new download rather
            // than reading the old result.
            if ((downloader == null) || (downloader.IsDone))
            {
                downloader = tile.GetDownloader();

                Downloads.DownloadStore.Announce(downloader, tile.VrContentID);
            }

            // If the tile gives no downloader, the content is treated as ready.
            if (downloader != null)
            {
                status(DownloaderStatus.InProgress);
                downloadStarted(true);
                vrLoadingScreenManager.SetLoadingCircleVisibility(true);

                while (!downloader.IsDone)
                {
                    vrLoadingScreenManager.SetLoadingCircleProgress(downloader.CombinedNormalizedProgress);
                    // Checked every frame; on cancel the circle is hidden and UserCancel is
                    // reported.
                    if (cancelFlag)
                    {
                        vrLoadingScreenManager.SetLoadingCircleVisibility(false);
                        status(DownloaderStatus.UserCancel);
                        yield break;
                    }
                    yield return null;
                }

                // Any error message maps to WebException; the downloader is then removed from the
                // store.
                status(string.IsNullOrEmpty(downloader.ErrorMessage) ? DownloaderStatus.Success : DownloaderStatus.WebException);
                Downloads.DownloadStore.Denounce(downloader);
            }
            else
            {
                status(DownloaderStatus.Success);
            }
        }
        else if (tile.IsContentCached)
        {
            // Offline with cached content counts as success.
            status(DownloaderStatus.Success);
            downloadStarted(true);
        }
        else
        {
            // Offline and not cached: CatchInSuccessfulDownload then opens the connection error
            // window.
            status(DownloaderStatus.NotConnected);
            downloadStarted(true);
        }
    }

    /// <summary>
    /// Builds new textures from the tile's local files; LoadImage resizes the zero-sized textures
    /// to the image. Mono tiles share one texture on both eyes, stereo tiles get one per eye.
    /// </summary>
    private void LoadPanorama(VRImageTile tile)
    {
        if (!tile.Stereoscopic)
        {
            Texture2D texture = new Texture2D(0, 0, TextureFormat.RGB24, false) { name = tile.LeftEyeLocalPath };
            texture.LoadImage(File.ReadAllBytes(tile.LeftEyeLocalPath));
            // Cleared after decoding and before assigning, so ClearPanorama destroys the previous
            // textures and not the new ones.
            ClearPanorama();
            SetPanorama(RenderSide.Both, texture);
        }
        else
        {
            Texture2D leftEyeTexture = new Texture2D(0, 0, TextureFormat.RGB24, false) { name = tile.LeftEyeLocalPath };
            Texture2D rightEyeTexture = new Texture2D(0, 0, TextureFormat.RGB24, false) { name = tile.RightEyeLocalPath };

            leftEyeTexture.LoadImage(File.ReadAllBytes(tile.LeftEyeLocalPath));
            rightEyeTexture.LoadImage(File.ReadAllBytes(tile.RightEyeLocalPath));

            ClearPanorama();
            SetPanorama(RenderSide.Left, leftEyeTexture);
            SetPanorama(RenderSide.Right, rightEyeTexture);
        }
    }

    /// <summary>
    /// Writes _MainTex; Both puts the same texture object on both eyes.
    /// </summary>
    private void SetPanorama(RenderSide side, Texture2D texture)
    {
        switch (side)
        {
            case RenderSide.Left:
                leftEye.material.SetTexture("_MainTex", texture);
                break;
            case RenderSide.Right:
                rightEye.material.SetTexture("_MainTex", texture);
                break;
            case RenderSide.Both:
                leftEye.material.SetTexture("_MainTex", texture);
                rightEye.material.SetTexture("_MainTex", texture);
                break;
        }
    }

    /// <summary>
    /// Labels a switch button with the target tile's description, cut to 50 characters; a null text
    /// or tile is logged and the label stays unchanged. Example: a 60-character description keeps
    /// characters 0 to 49.
    /// </summary>
    private void SetDescription(Text textComponent, Tile tile)
    {
        if (textComponent == null || tile == null)
        {
            Debug.LogError("Text Component: " + textComponent);
            Debug.LogError("Tile: " + tile);
            return;
        }

        string s = tile.Description;

        // 50 is arbitrary here, there has to be a designed limit to how long those panorama switches can be
        if (s.Length > 50)
        {
            s = s.Substring(0, 50);
            textComponent.text = s;
        }
        else
        {
            textComponent.text = s;
        }
    }

    /// <summary>
    /// Turns the sphere parent around Y so the tile's focus angle lines up with the current yaw:
    /// the center camera's in single setup, the camera parent's in duo setup, 0 for any other.
    /// Example: yaw 30 and focus angle 90 give 30 + (180 - 90) = 120 degrees.
    /// </summary>
    private void SetSphereRotation(int focusAngle)
    {
        float rotation = 0f;
        switch(CameraContainer.Instance.CurrentCameraSet.Setup)
        {
            case CameraHolder.CameraSetup.Single:
                rotation = CameraContainer.Instance.CurrentCameraSet.CenterCamera.transform.eulerAngles.y;
                break;
            case CameraHolder.CameraSetup.Duo:
                rotation = CameraContainer.Instance.CurrentCameraSet.CameraParent.transform.eulerAngles.y;
                break;
        }

        float focusRotation = rotation + (180f - focusAngle);

        SphereParent.transform.rotation = Quaternion.Euler(0f, focusRotation, 0f);
    }

    /// <summary>
    /// Follows LoadVRImageContent up to the black fade, then prepares video instead of a texture:
    /// starts sound, restores the placeholder, starts subtitles when enabled and supported, and
    /// loads the video through VideoManager.
    /// </summary>
    public IEnumerator LoadVRVideoContent(VRVideoTile vrVideoTile)
    {
        ResetForLoading();

        UpdateVRButtons(vrVideoTile);

        leftEye.gameObject.SetActive(false);
        rightEye.gameObject.SetActive(false);

        Manager<MainUI>.Instance.BlockedSwitch = true;
        IsLoadingContent = true;

        if (!vrVideoTile.IsContentCached)
        {
            DownloaderStatus downloadStatus = DownloaderStatus.Invalid;
            bool downloadStarted = false;
            Coroutine downloadRoutine = StartCoroutine(DownloadContent(vrVideoTile,
                s => { downloadStatus = s; },
                x => { downloadStarted = x; })
            );
            while ((downloadStarted == false) && downloadStatus != DownloaderStatus.Success)
                yield return null;
            if (downloadStatus != DownloaderStatus.InProgress && downloadStatus != DownloaderStatus.Success)
            {
                CatchInSuccessfulDownload(downloadStatus);
                yield break;
            }
            Manager<MainUI>.Instance.UICanvas.gameObject.SetActive(false);
            vrLoadingScreenManager.SetMainUILoadingScreenActive(false);
            leftEye.gameObject.SetActive(true);
            rightEye.gameObject.SetActive(true);
            yield return StartCoroutine(Manager<MainUI>.Instance.PanoramaMode());
            PanoramaUI.SetActive(true);
            yield return downloadRoutine;
            if (cancelFlag)
                yield break;
            if (downloadStatus != DownloaderStatus.Success)
            {
                CatchInSuccessfulDownload(downloadStatus);
                yield break;
            }
        }
        else if (Manager<MainUI>.Instance.UICanvas.gameObject.activeInHierarchy)
        {
            vrLoadingScreenManager.SetMainUILoadingScreenActive(true);
        }
        else
        {
            vrLoadingScreenManager.SetMainUILoadingScreenActive(false);
        }

        vrLoadingScreenManager.SetDescription(vrVideoTile.Description);
        vrLoadingScreenManager.FadeDescription(true);
        vrLoadingScreenManager.SetLoadingCircleVisibility(false);
        overlayUIGroup.interactable = false;
        yield return StartCoroutine(vrLoadingScreenManager.FadeBlackScreen(true));
        yield return StartCoroutine(Manager<MainUI>.Instance.PanoramaMode());
        yield return new WaitForSeconds(0.2f);
        Manager<MainUI>.Instance.UICanvas.gameObject.SetActive(false);
        vrLoadingScreenManager.SetMainUILoadingScreenActive(false);
        PanoramaUI.SetActive(true);

        SetSphereRotation(vrVideoTile.FocusAngle);

        leftEye.gameObject.SetActive(true);
        rightEye.gameObject.SetActive(true);

        SoundEngine.Instance.PlaySound(vrVideoTile);

        ClearPanorama();
        if (Settings.UseSubtitles && vrVideoTile.SupportsSubtitle)
        {
            // Subtitles are started on Master and not awaited.
            Master.Instance.StartCoroutine(Manager<SubtitleManager>.Instance.SetSubtitle(vrVideoTile));
        }
        VideoMaterialMode = false;
        VideoManager vm = Manager<VideoManager>.Instance;
        vm.Unload();
        vm.SetAutoProceed(vrVideoTile.AutoProceed);

        // One frame passes between Unload and Load.
        yield return null; // next frame

        // The TBE file is passed only when the tile supports 3D sound and that file is cached;
        // otherwise an empty path is passed.
        if ((vrVideoTile.SupportsThreeDSound) && vrVideoTile.IsTBECached)
        {
            yield return vm.StartCoroutine(vm.Load(vrVideoTile.VideoLocalURL, vrVideoTile.Stereoscopic, vrVideoTile.TBELocalURL));
        }
        else
        {
            yield return vm.StartCoroutine(vm.Load(vrVideoTile.VideoLocalURL, vrVideoTile.Stereoscopic, string.Empty));
        }
        // Stops before FinishUpLoading when the video manager is not activated, so the tile is not
        // made current.
        if (!vm.Activated)
            yield break;

        FinishUpLoading(vrVideoTile);

        leftEye.gameObject.SetActive(true);
        rightEye.gameObject.SetActive(true);

        yield return StartCoroutine(vrLoadingScreenManager.FadeBlackScreen(false));
        yield return new WaitForSeconds(0.5f);
        Manager<MainUI>.Instance.BlockedSwitch = false;
        IsLoadingContent = false;
        VRLoadingScreenManager.OnDescriptionFadeOut += () =>
        {
            vrLoadingScreenManager.SetParentActive(false);
        };
        vrLoadingScreenManager.FadeDescription(false);
        overlayUIGroup.interactable = true;
    }

    public Tile CurrentTile { get { return currentTile; } }

    private bool VideoMaterialMode
    {
        // True only when both eyes use the video material; setting true assigns it to both eyes,
        // and setting false changes nothing.
        get { return leftEye.material.Equals(videoMaterial) && rightEye.material.Equals(videoMaterial); }
        set
        {
            if(value)
            {
                leftEye.material = videoMaterial;
                rightEye.material = leftEye.material;
            }
        }
    }

    /// <summary>
    /// Left empty; nothing is initialised on Awake here.
    /// </summary>
    public override void InitializeOnAwake()
    {
    }
}
