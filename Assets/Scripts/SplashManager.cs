/*
 * Runs the startup splash and then fires the DoneSplash trigger on the AppInitialization animator.
 * The splash is either a sequence of faded sprites or a video, played from persistent data, from
 * streaming assets or as a full-screen handheld movie. Start records on that animator whether a
 * downloaded image or video is cached and which packaged video option Settings selects. The image
 * list is filled in the editor through SetSplash or from the cached JPEG through
 * LoadLocalImageSplashScreen. The two web coroutines download into the files that the other
 * methods read.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

using UnityEngine.SceneManagement;
using UnityEngine.UI;
using PrivaNia.Downloads;

/// <summary>
/// One entry of the image sequence; TimeToShow is the number of seconds the image is held at full
/// opacity.
/// </summary>
[System.Serializable]
public class SplashImage
{
    public Sprite SplashSprite;
    /// <summary>
    /// Default of 3 seconds, which entries created in SetSplash and LoadLocalImageSplashScreen
    /// keep.
    /// </summary>
    public float TimeToShow = 3f;
}

public class SplashManager : Manager<SplashManager>
{
    #region Variables

    /// <summary>
    /// Get a direct reference to our splash images.
    /// </summary>
    [SerializeField]
    List<SplashImage> splashImages = new List<SplashImage>();

    /// <summary>
    /// This is the camera that the canvas is outputting to.
    /// </summary>
    [SerializeField]
    private Camera defaultCamera;

    /// <summary>
    /// The UI Canvas for the splashscreen will be attached.
    /// </summary>
    [SerializeField]
    private GameObject splashCanvas;

    /// <summary>
    /// The splash image that will display our image.
    /// </summary>
    [SerializeField]
    private Image imageSplashHolder;

    /// <summary>
    /// The splash image that will hold the video and display it.
    /// </summary>
    [SerializeField]
    private RawImage videoSplashHolder;

    /// <summary>
    /// The media player controller.
    /// </summary>
    [SerializeField]
    private MediaPlayerCtrl videoSplashCtrl;

    /// <summary>
    /// Done with playing the video?
    /// </summary>
    public bool IsSplashDone;

    #endregion

    /// <summary>
    /// Initiate the singleton pattern.
    /// </summary>
    public override void InitializeOnAwake()
    {}

    public void Start()
    {
        // The cache checks use the same file names the download and load methods use:
        // SplashScreen.jpg and SplashScreen.mp4 under persistentDataPath.
        Manager<AppInitialization>.Instance.AppInitAnimator.SetBool(AppInitialization.IsImageSplashCachedIndex, Manager<Cache>.Instance.IsAvailableFromDisk(Application.persistentDataPath + "/SplashScreen.jpg"));
        Manager<AppInitialization>.Instance.AppInitAnimator.SetBool(AppInitialization.IsMovieSplashCachedIndex, Manager<Cache>.Instance.IsAvailableFromDisk(Application.persistentDataPath + "/SplashScreen.mp4"));
        // The two packaged video choices come straight from Settings.
        Manager<AppInitialization>.Instance.AppInitAnimator.SetBool(AppInitialization.PrepackagedVideoSplashIndex, Manager<Settings>.Instance.UsePrepackagedClientMovieSplash);
        Manager<AppInitialization>.Instance.AppInitAnimator.SetBool(AppInitialization.ZenvoDexMovieSplashBoolIndex, Manager<Settings>.Instance.UseZenvoDexMovieSplash);
    }

    /// <summary>
    /// Shows the image splash.
    /// </summary>
    /// <returns>IEnumerator</returns>
    public IEnumerator ShowImageSplash()
    {
        // Entries without a sprite or texture are skipped, so an empty or unusable list goes
        // straight to the done trigger.
        foreach (var splash in splashImages)
        {
            if (splash.SplashSprite == null || splash.SplashSprite.texture == null)
            {
                continue;
            }

            // Alpha is set to 0 before the sprite is swapped, so the new image fades in from
            // transparent.
            imageSplashHolder.canvasRenderer.SetAlpha(0f);
            imageSplashHolder.sprite = splash.SplashSprite;
            // Each image takes a 0.75 s fade-in, then TimeToShow, then a 0.75 s fade-out, which is
            // about 4.5 s with the default. The true argument makes the fades ignore
            // Time.timeScale.
            imageSplashHolder.CrossFadeAlpha(1f, 0.75f, true);
            // Waits until the renderer alpha equals exactly 1 before the hold starts.
            yield return new WaitUntil(() => imageSplashHolder.canvasRenderer.GetAlpha().Equals(1f));
            yield return new WaitForSeconds(splash.TimeToShow);
            imageSplashHolder.CrossFadeAlpha(0f, 0.75f, true);
            yield return new WaitUntil(() => imageSplashHolder.canvasRenderer.GetAlpha().Equals(0f));
        }

        // The trigger is fired only when an AppInitialization instance exists.
        if (Manager<AppInitialization>.Instance != null)
        {
            Manager<AppInitialization>.Instance.AppInitAnimator.SetTrigger(AppInitialization.DoneSplashIndex);
        }
    }

    /// <summary>
    /// Shows the video splash.
    /// </summary>
    /// <returns>The IEnumerator for Courutine</returns>
    public IEnumerator ShowVideoSplash()
    {
        // Plays the downloaded video; if the file is absent the splash ends at once without an
        // error.
        var videoLocalPath = Application.persistentDataPath + "/SplashScreen.mp4";

        if (!File.Exists(videoLocalPath))
        {
            if (Manager<AppInitialization>.Instance != null)
            {
                Manager<AppInitialization>.Instance.AppInitAnimator.SetTrigger(AppInitialization.DoneSplashIndex);
            }
            yield break;
        }

         // The player is given a file URL rather than a plain path.
         videoLocalPath = "file:///" + videoLocalPath;

        videoSplashCtrl.m_bAutoPlay = true;

        videoSplashCtrl.Load(videoLocalPath);

        var videoEnded = false;
        // The end and first-frame callbacks only set local flags, and the loops below poll those
        // flags once per frame.
        videoSplashCtrl.OnEnd += () => videoEnded = true;

        // Rotation is unlocked while the video plays and locked back to portrait after it ends.
        Screen.orientation = ScreenOrientation.AutoRotation;  

        var firstFrameReady = false;
        videoSplashCtrl.OnVideoFirstFrameReady += () => firstFrameReady = true;
        while (!firstFrameReady)
        {
            yield return null;
        }
        
        // The size is read after the first frame is ready. For example, 1920 by 1080 gives a ratio
        // of about 1.78, and FitInParent sizes the RawImage to the largest area of that ratio
        // inside its parent.
        float videoWidth = videoSplashCtrl.GetVideoWidth();
        float videoHeight = videoSplashCtrl.GetVideoHeight(); 

        var ratio = videoWidth / videoHeight;
        var aspectRatioFitter = videoSplashHolder.gameObject.GetComponent<UnityEngine.UI.AspectRatioFitter>();
        aspectRatioFitter.aspectMode = UnityEngine.UI.AspectRatioFitter.AspectMode.FitInParent;
        aspectRatioFitter.aspectRatio = ratio;

        while (!videoEnded)
        {
            yield return null;
        }

        Screen.orientation = ScreenOrientation.Portrait;

        videoSplashCtrl.UnLoad();

        if (Manager<AppInitialization>.Instance != null)
        {
            Manager<AppInitialization>.Instance.AppInitAnimator.SetTrigger(AppInitialization.DoneSplashIndex);
        }
    }

    /// <summary>
    /// Same flow as ShowVideoSplash, but it reads the video bundled under streamingAssetsPath and
    /// leaves the screen orientation unchanged.
    /// </summary>
    public IEnumerator ShowPrepackagedVideoSplash()
    {
        var videoLocalPath = Application.streamingAssetsPath + "/SplashScreen.mp4";
        
        if (!File.Exists(videoLocalPath))
        {
            if (Manager<AppInitialization>.Instance != null)
            {
                Manager<AppInitialization>.Instance.AppInitAnimator.SetTrigger(AppInitialization.DoneSplashIndex);
            }
            yield break;
        }
        
        videoLocalPath = "file:///" + videoLocalPath;
        
        videoSplashCtrl.m_bAutoPlay = true;
        
        videoSplashCtrl.Load(videoLocalPath);
        
        var videoEnded = false;
        videoSplashCtrl.OnEnd += () => videoEnded = true;

        var firstFrameReady = false;
        videoSplashCtrl.OnVideoFirstFrameReady += () => firstFrameReady = true;
        while (!firstFrameReady)
        {
            yield return null;
        }
        
        float videoWidth = videoSplashCtrl.GetVideoWidth();
        float videoHeight = videoSplashCtrl.GetVideoHeight();
        
        var ratio = videoWidth / videoHeight;
        var aspectRatioFitter = videoSplashHolder.gameObject.GetComponent<UnityEngine.UI.AspectRatioFitter>();
        aspectRatioFitter.aspectMode = UnityEngine.UI.AspectRatioFitter.AspectMode.FitInParent;
        aspectRatioFitter.aspectRatio = ratio;
        
        while (!videoEnded)
        {
            yield return null;
        }
        
        videoSplashCtrl.UnLoad();

        if (Manager<AppInitialization>.Instance != null)
        {
            Manager<AppInitialization>.Instance.AppInitAnimator.SetTrigger(AppInitialization.DoneSplashIndex);
        }

    }

    /// <summary>
    /// Plays a movie bundled with the build in full screen, and any input cancels it; after one
    /// frame the done trigger fires.
    /// </summary>
    public IEnumerator ShowZenvoDexMovieSplash()
    {
        Handheld.PlayFullScreenMovie("ZenvoDexVideoSplash.mp4", Color.white, FullScreenMovieControlMode.CancelOnInput);
        yield return null;
        if (Manager<AppInitialization>.Instance != null)
        {
            Manager<AppInitialization>.Instance.AppInitAnimator.SetTrigger(AppInitialization.DoneSplashIndex);
        }
    }
    
    /// <summary>
    /// For skipping the video if we are playing it.
    /// </summary>
    public void SkipVideo()
    {
        // Does nothing unless the player reports PLAYING.
        if (videoSplashCtrl.GetCurrentState() != MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING)
        {
            return;
        }

        videoSplashCtrl.EndVideo();
    }

    /// <summary>
    /// Sets the splash image.
    /// </summary>
    /// <param name="sprite">The sprite for the splash.</param>
    public void SetSplash(Sprite sprite)
    {
        // Acts only in the editor; in a build the call returns without changing the list.
        if (!Application.isEditor)
        {
            return;
        }

        if (sprite == null)
        {
            Debug.LogError("Error setting splash image, sprite is null");
        }
        else
        {
            // Replaces the whole list with a single entry that uses the default show time.
            splashImages.Clear();
            SplashImage splash = new SplashImage()
            {
                SplashSprite = sprite
            };
            splashImages.Add(splash);
        }
    }

    /// <summary>
    /// For opening the image directly from disk into Unity so it doesnt have to be a part of the android.manifest files in the plugins/android
    /// </summary>
    public void LoadLocalImageSplashScreen()
    {
        string imgPath = Application.persistentDataPath + "/SplashScreen.jpg";
        if (!File.Exists(imgPath))
        {
            return;
        }

        // Created at size 0 by 0; LoadImage resizes it to the decoded image.
        Texture2D tex = new Texture2D(0, 0, TextureFormat.RGB24, false);
        tex.LoadImage(File.ReadAllBytes(imgPath));
        tex.name = Path.GetFileName(imgPath);

        // The sprite covers the full texture and has a centered pivot.
        Sprite sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        if (sprite != null)
        {
            SplashImage splash = new SplashImage()
            {
                SplashSprite = sprite
            };
            // As in SetSplash, the loaded image becomes the only entry.
            splashImages.Clear();
            splashImages.Add(splash);
        }
        else
        {
            Debug.LogError("SplashSprite is null\n" + imgPath);
        }
    }

    public IEnumerator GetImageSplashFromWeb()
    {
        Debug.Log("<b>Splash Manager</b>: Starting Image download");

        // The web file name is lowercase, while the local target is SplashScreen.jpg, the name
        // that Start and LoadLocalImageSplashScreen look for.
        string webURL = Manager<Settings>.Instance.BaseURL + Manager<Settings>.Instance.AccountGUID + "/splashscreen.jpg";
        string localURL = Application.persistentDataPath + "/SplashScreen.jpg";

        string error = null;
        // Failures come back through the second callback into error. The arguments are the local
        // target, the web URL, a temporary folder under temporaryCachePath and default(Mode).
        Downloader splashDownload = Downloader.New(
            null,
            s => error = s, 
            new DownloaderArgs(
                localURL,
                webURL, 
                Path.Combine(Application.temporaryCachePath, "splash"),
                default(Mode))
        );

        // Polled once per frame until the download reports done.
        while (!splashDownload.IsDone)
        {
            yield return null;
        }

        // Success is judged only by the absence of an error message.
        if (!string.IsNullOrEmpty(error))
        {
            Debug.LogErrorFormat("Couldn't get the image splash from web ({0})", error);
        }
        else if (Debug.isDebugBuild)
        {
            Debug.Log("Downloaded Movie splash Successfully");
        }
    }

    public IEnumerator GetVideoSplashFromWeb()
    {
        Debug.Log("<b>Splash Manager</b>: Starting video download");
        string webURL = Manager<Settings>.Instance.BaseURL + Manager<Settings>.Instance.AccountGUID + "/splashscreen.mp4";
        string localURL = Application.persistentDataPath + "/SplashScreen.mp4";

        var error = default(string);
        // Same pattern as the image download, with splashmov as its own temporary folder name.
        Downloader dld = Downloader.New(null, s => error = s, new DownloaderArgs(localURL, webURL, Path.Combine(Application.temporaryCachePath, "splashmov"), default(Mode)));

        while (!dld.IsDone)
        {
            yield return null;
        }
          
        if (!string.IsNullOrEmpty(error))
        {
            Debug.LogErrorFormat("Couldn't get the movie splash from web ({0})", error);
        }
        else
        {
            Debug.Log("<b>Splash Manager</b> Downloaded Movie splash Successfully");
        }
    }

    /// <summary>
    /// Unloads the pre packaged splash images which have been loaded via the Resources.Loader
    /// </summary>
    public void UnloadPrepackagedSplashImages()
    {
        // Only entries that have a texture are unloaded through Resources, and then the list is
        // emptied.
        foreach (var splash in splashImages.Where(x => x.SplashSprite != null && x.SplashSprite.texture != null))
        {
            Resources.UnloadAsset(splash.SplashSprite.texture);
        }

        splashImages.Clear();
    }

    /// <summary>
    /// Unloads the locally loaded splash images which have been downloaded and loaded
    /// </summary>
    public void UnloadLocalLoadedSplashImages()
    {
        foreach (var splash in splashImages)
        {
           // Textures built at runtime by LoadLocalImageSplashScreen are freed with Destroy rather
           // than through Resources.
           Destroy(splash.SplashSprite.texture);
        }
    }

    public void SetActiveVideoSplash(bool value)
    {
        videoSplashHolder.gameObject.SetActive(value);
    }

    public void SetActiveImageSplash(bool value)
    {
        imageSplashHolder.gameObject.SetActive(value);
    }

    /// <summary>
    /// Used in the float upside down mode
    /// </summary>
    public void FlipVideoUV()
    {
        // A UV rect with y 1 and height -1 samples the texture from the top down, which shows the
        // video upside down.
        Rect rect = videoSplashHolder.uvRect;

        // If the rect is already flipped the method returns, so repeated calls do not flip it
        // back.
        if (rect.y.Equals(1f) && rect.height.Equals(-1f))
        {
            return; 
        }

        rect.y = 1;
        rect.height = -1;
        videoSplashHolder.uvRect = rect;
    }

    public void DestroyCanvas()
    {
        // Destroy removes the splash canvas object at the end of the current frame.
        Destroy(splashCanvas);
    }
}
