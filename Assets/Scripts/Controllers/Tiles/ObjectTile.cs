/*
 * Tile for one object in the object list. Executing it activates the VR window, has TileManager
 * build that object's VR tiles and opens the side window. It then chains two static MenuStates
 * handlers so that the VR tile list is destroyed when a window later finishes closing. The
 * more-info and YouTube links report clicks to analytics with the object ID and are removed when
 * no URL is given. A shared default thumbnail texture is loaded lazily from Resources.
 */
using ZenvoDex.Analytics;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ObjectTile : Tile {
    #region Variables

    #region SerializeField

    [SerializeField]
    private WebsiteLink moreInfoLink;
    [SerializeField]
    private YoutubeLink youtubeLink;

    #endregion

    #region Private / Protected

    /// <summary>
    /// Static, so every ObjectTile shares one texture.
    /// </summary>
    private static Texture2D defaultThumbnail;

    #endregion

    #endregion

    #region Get Methods

    /// <summary>
    /// Loads from Resources on first use and caches the result. If loading fails, the null result
    /// is not cached, so the next access tries again.
    /// </summary>
    public static Texture2D DefaultThumbnail {
        get
        {
            if (defaultThumbnail != null) {
                return defaultThumbnail;
            }

            Debug.Log("Loading Default Thumbnail Sprite");
            defaultThumbnail = Resources.Load<Texture2D>("Default Thumbnail");
            return defaultThumbnail;
        }
    }

    #endregion

    #region BaseMethods

    /// <summary>
    /// With a URL, the link is set and clicks are logged with this ObjectID and that URL. With null
    /// or empty, the link's GameObject is destroyed; after that frame the field compares null and
    /// later calls return early. A missing link component is ignored silently, whereas
    /// SetYoutubeLink logs an error.
    /// </summary>
    public void SetMoreInfoLink(string moreInfoUrl) {
        if (moreInfoLink == null)
            return;

        if (string.IsNullOrEmpty(moreInfoUrl) == false) {
            moreInfoLink.SetLink(moreInfoUrl);
            moreInfoLink.SetClickCallback(() => { Manager<AnalyticsManager>.Instance.UserClickedLink(ObjectID, moreInfoUrl); });
        } else
            Destroy(moreInfoLink.gameObject);
    }

    public void SetYoutubeLink(string youtubeUrl) {
        if (youtubeLink == null) {
            Debug.LogError("Can't find the youtube link component");
            return;
        }

        if (string.IsNullOrEmpty(youtubeUrl) == false) {
            youtubeLink.SetLink(youtubeUrl);
            youtubeLink.SetClickCallback(() => { Manager<AnalyticsManager>.Instance.UserClickedLink(ObjectID, youtubeUrl); });
        } else
            Destroy(youtubeLink.gameObject);
    }

    protected override void SetPreferredHeight() {
        float padding = UIScaler.DPToPixel(16);

        // Height is two thirds of the portrait width less 16 dp of padding; e.g. a width of 1080
        // and padding of 48 px give (1080 − 48) / 1.5 = 688.
        TileLayoutElement.preferredHeight = ((Manager<UIScaler>.Instance.ScreenSizePortrait.x - padding) / 1.5f);
    }
    #endregion

    /// <summary>
    /// The window is activated and filled before the side window opens. The open handler is added
    /// after OpenSideWindow, and it removes itself at the next window open end raised by
    /// MenuStates.
    /// </summary>
    public override void ExecuteTile() {
        Master.Instance.TileManager.VRImageWindow.gameObject.SetActive(true);
        Master.Instance.TileManager.InitializeVRImageTiles(this);

        Manager<MenuStates>.Instance.OpenSideWindow(Manager<MenuStates>.Instance.VRImageViewState);
        MenuStates.OnWindowOpenEnd += OnVRImageWindowOpen;
    }

    public override void LoadContent() {
        // GetFirstVRContentTile rebuilds the VR tile list before returning its first tile. Image
        // and video tiles go to different PanoramaManager loaders, which run as coroutines on this
        // tile and stop if it is destroyed or deactivated. An object with no VR content sends the
        // browser home.
        Tile tile = Master.Instance.TileManager.GetFirstVRContentTile(this);

        if (tile != null) {
            if (tile is VRImageTile)
                StartCoroutine(Manager<PanoramaManager>.Instance.LoadVRImageContent((VRImageTile)tile));
            else if (tile is VRVideoTile)
                StartCoroutine(Manager<PanoramaManager>.Instance.LoadVRVideoContent((VRVideoTile)tile));
        } else {
            Manager<ObjectBrowser>.Instance.Home();
        }
    }

    /// <summary>
    /// Swaps the open hook for a close hook, so the VR tiles are destroyed once, at the next window
    /// close end.
    /// </summary>
    private void OnVRImageWindowOpen() {
        MenuStates.OnWindowOpenEnd -= OnVRImageWindowOpen;
        MenuStates.OnWindowCloseEnd += OnVRImageWindowClose;
    }

    private void OnVRImageWindowClose() {
		MenuStates.OnWindowCloseEnd -= OnVRImageWindowClose;
        Master.Instance.TileManager.CleanTileList(Master.Instance.TileManager.VRImageTileList);
    }

    #region Override Web / Local URLs


    // Object Related Media
    public override string WebURL {
        get { return string.Format("{0}{1}/{2}/{2}_object", Manager<Settings>.Instance.BaseURL, string.IsNullOrEmpty(OverrideID) ? Manager<Settings>.Instance.AccountGUID : OverrideID, ObjectID); }
    }

    public override string LocalURL {
        get { return string.Format("{0}/{1}/{1}_object", Application.persistentDataPath, ObjectID); }
    }

    public override string WebSoundURL {
        get {
            switch (SoundLayer) {
                case SoundEngine.SoundLayer.Object:
                    return string.Format("{0}{1}/{2}/sound_object_{2}.mp3", Manager<Settings>.Instance.BaseURL, string.IsNullOrEmpty(OverrideID) ? Manager<Settings>.Instance.AccountGUID : OverrideID, ObjectID);
                case SoundEngine.SoundLayer.VrContent:
                    return string.Format("{0}{1}/{2}/sound_vrimage_{3}.mp3", Manager<Settings>.Instance.BaseURL, string.IsNullOrEmpty(OverrideID) ? Manager<Settings>.Instance.AccountGUID : OverrideID, ObjectID, VrContentID);
                case SoundEngine.SoundLayer.VrVideo:
                case SoundEngine.SoundLayer.None:
                default:
                    return string.Empty;
            }
        }
    }

    public override string LocalSoundURL {
        get {
            switch (SoundLayer) {
                case SoundEngine.SoundLayer.Object:
                    return string.Format("{0}/{1}/sound_object_{1}.mp3", Application.persistentDataPath, ObjectID);
                case SoundEngine.SoundLayer.VrContent:
                    return string.Format("{0}/{1}/sound_vrimage_{2}.mp3", Application.persistentDataPath, ObjectID, VrContentID);
                case SoundEngine.SoundLayer.VrVideo:
                case SoundEngine.SoundLayer.None:
                default:
                    return string.Empty;
            }
        }
    }

    #endregion

    public override void DisableTile() {
        Button button = GetComponent<Button>();
        // Assumes a Button on this object; without one this line throws.
        button.interactable = false;
    }

    public override void UnRegisterTile() {
        Master.Instance.TileManager.ObjectTileList.Remove(this);
    }
}
