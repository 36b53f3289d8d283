/*
 * Implements an abstract list tile that sizes itself, hides itself when a password is set, and
 * loads its thumbnail. InitializeThumbnail starts GetThumbnail, which tries the disk cache first.
 * If the file is not on disk and the last connection succeeded, it downloads from the web and
 * writes the result back to the cache. When offline, object tiles get the shared default thumbnail
 * and all other tiles destroy themselves. A tile counts as having a thumbnail whenever Thumbnail
 * holds any texture. IsInitializingThumbnail stops a second load from starting while one is
 * running. OnDestroy frees the texture and then calls the subclass's unregister step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Lanneza;
using PrivaNia.Downloads;
using UnityEngine;
using UnityEngine.UI;

public abstract class Tile : MonoBehaviour
{
    public bool InitializedTile;
    public bool IsResourceTile;
    public string OverrideID;
    public int ObjectID;
    public int VrContentID;
    public Button TileButton;
    public Text DescriptionText;
    public RawImage Thumbnail;
    public bool IsInitializingThumbnail;
    public string EncryptedPassword;       //if Empty no password Necessary

    /// <summary>
    /// Spinner shown while the thumbnail loads; when it is unassigned, ShowLoadingIcon logs an
    /// error and does nothing else.
    /// </summary>
    [SerializeField]

    private CircleLoading circleLoadIcon;

    private CanvasGroup canvasGroup;
    private LayoutElement _tileLayoutElement;

    /// <summary>
    /// These parts build file names by concatenation, for example LocalURL + "_L" + "." + "jpg"
    /// gives ".../12/345_L.jpg" for ObjectID 12 and VrContentID 345.
    /// </summary>
    public const string JPGExtension = "jpg";
    public const string MP4Extension = "mp4";
    public const string LeftEyeSuffix = "_L";
    public const string RightEyeSuffix = "_R";

    /// <summary>
    /// InitializeTile calls this first; subclasses write into TileLayoutElement.preferredHeight.
    /// </summary>
    protected abstract void SetPreferredHeight();

    public SoundEngine.SoundLayer SoundLayer = SoundEngine.SoundLayer.None;
    public List<TileDocumentManager.HotspotData> Hotspots = new List<TileDocumentManager.HotspotData>();

    public int FocusAngle;

    /// <summary>
    /// Also available from the Inspector context menu; VRContentTile overrides it to resume
    /// preloading after this base work.
    /// </summary>
    [ContextMenu("InitializeTile")]
    public virtual void InitializeTile()
    {
        SetPreferredHeight();

        //search for password
        if (!string.IsNullOrEmpty(EncryptedPassword))
        {
            // A deactivated tile is no longer activeInHierarchy, so InitializeThumbnail returns
            // early for it.
            gameObject.SetActive(false);
        }

        //prevent phantom whitelines before last letters
        General.NextFrame(this, CheckDescription);

        // Set last; VRContentTile.OnEnable reads this flag so it only resumes preloading after the
        // first initialization.
        InitializedTile = true;
    }

    /// <summary>
    /// Runs one frame after initialization. When the text generator's visible character count
    /// differs from the string length, each newline becomes a space, so "Old\nTown" is rewritten as
    /// "Old Town".
    /// </summary>
    private void CheckDescription()
    {
        if (DescriptionText == null)
        {
            return;
        }

        if (DescriptionText.cachedTextGenerator.characterCountVisible != DescriptionText.text.Length)
        {
            DescriptionText.text = DescriptionText.text.Replace("\n", " ");
        }
    }

    public abstract void ExecuteTile();

    public abstract void LoadContent();

    /// <summary>
    /// Resolved lazily and cached; a LayoutElement is added when the object has none, so
    /// SetPreferredHeight always has one to write to.
    /// </summary>
    protected LayoutElement TileLayoutElement
    {
        get
        {
            if (_tileLayoutElement != null)
            {
                return _tileLayoutElement;
            }
            _tileLayoutElement = GetComponent<LayoutElement>();
            if (_tileLayoutElement == null)
            {
                _tileLayoutElement = gameObject.AddComponent<LayoutElement>();
            }

            return _tileLayoutElement;
        }
    }

    /// <summary>
    /// Reads and writes the label directly, so DescriptionText must be assigned before this
    /// property is used.
    /// </summary>
    public string Description
    {
        get { return DescriptionText.text; }
        set { DescriptionText.text = value; }
    }

    /// <summary>
    /// The thumbnail code appends ".jpg" to WebURL and LocalURL; the subclasses define the base
    /// addresses.
    /// </summary>
    public abstract string WebURL { get; }

    public abstract string LocalURL { get; }

    public abstract string LocalSoundURL { get; }

    public abstract string WebSoundURL { get; }

    /// <summary>
    /// Returns early when a texture is already present, a load is running, or the tile is inactive.
    /// The coroutine runs on Master.Instance instead of this tile, so deactivating the tile does
    /// not stop it.
    /// </summary>
    public void InitializeThumbnail()
    {
        if (InitializedThumbnail
            || IsInitializingThumbnail
            || !gameObject.activeInHierarchy)
        {
            return;
        }

        if (Thumbnail.texture == null)
        {
            // The flag is set before the coroutine starts, so repeated calls in the same frame
            // return early.
            IsInitializingThumbnail = true;
            ShowLoadingIcon(true);
            Master.Instance.StartCoroutine(GetThumbnail());
        }
    }

    private IEnumerator GetThumbnail()
    {
        var cache = Manager<Cache>.Instance;
        // A disk hit uses LocalURL + ".jpg", for example ".../12/345.jpg".
        if (cache.IsAvailableFromDisk(LocalURL + ".jpg"))
        {
            yield return Master.Instance.StartCoroutine(DownloadUtil.DownloadThumbnail(LocalURL + ".jpg", Thumbnail, true));

            // Success is judged by whether a texture landed in Thumbnail. On failure only the flag
            // is cleared and the spinner stays, so a later InitializeThumbnail call tries again.
            if (InitializedThumbnail)
            {
                ShowLoadingIcon(false);
            }
            else
            {
                IsInitializingThumbnail = false;
            }
        }
        else
        {
            if (Settings.LastConnectionSuccessful)
            {
                yield return Master.Instance.StartCoroutine(DownloadUtil.DownloadThumbnail(WebURL + ".jpg", Thumbnail, false));

                if (InitializedThumbnail)
                {
                    // Caching the downloaded texture lets the next call take the disk branch.
                    cache.WriteToDisk(LocalURL + ".jpg", (Texture2D)Thumbnail.texture);
                }
                else
                {
                    Thumbnail.texture = ObjectTile.DefaultThumbnail;
                }

                ShowLoadingIcon(false);
            }
            else
            {
                if (Debug.isDebugBuild)
                    Debug.LogWarning("Loading Thumbnail failed\nobjectID: " + ObjectID + " imageID: " + VrContentID);

                // Offline, object tiles fall back to the default image, while any other tile is
                // removed; that removal triggers OnDestroy and unregisters the tile.
                if (this is ObjectTile || this is ObjectBrowserTile)
                {
                    Thumbnail.texture = ObjectTile.DefaultThumbnail;
                    ShowLoadingIcon(false);
                }
                else
                {                    
                    DestroyTile();
                }
            }
        }
    }

    /// <summary>
    /// Only downloaded textures are destroyed, never the shared default. Clearing the texture and
    /// the flag lets InitializeThumbnail load the image again later.
    /// </summary>
    public void UnloadThumbnail()
    {
        if (Thumbnail.texture != null && Thumbnail.texture != ObjectTile.DefaultThumbnail)
        {
            Destroy(Thumbnail.texture);
            Thumbnail.texture = null;
            IsInitializingThumbnail = false;
            ShowLoadingIcon(true);
        }
    }

    /// <summary>
    /// The component's enabled state mirrors value, but its GameObject is shown only when value is
    /// true and no thumbnail is loaded yet.
    /// </summary>
    public void ShowLoadingIcon(bool value)
    {
        if (circleLoadIcon != null)
        {
            circleLoadIcon.enabled = value;
            if (value && InitializedThumbnail)
            {
                circleLoadIcon.gameObject.SetActive(false);
            }
            else
            {
                circleLoadIcon.gameObject.SetActive(value);
            }
        }
        else
        {
            Debug.LogError("CircleLoadIcon not found");
        }
    }

    public virtual bool IsThumbnailCached
    {
        get { return Manager<Cache>.Instance.IsAvailableFromDisk(LocalURL + ".jpg"); }
    }

    /// <summary>
    /// This is also true when Thumbnail holds the default texture.
    /// </summary>
    public bool InitializedThumbnail
    {
        get { return Thumbnail.texture != null; }
    }

    public abstract void UnRegisterTile();

    public virtual void DisableTile() { }

    public virtual void OnDestroy()
    {
        UnloadThumbnail();
        UnRegisterTile();
    }

    public void DestroyTile()
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// Hides the tile through CanvasGroup alpha and interactable while the GameObject stays active,
    /// so the tile keeps its layout slot. A CanvasGroup must exist on the object; it is cached on
    /// the first call.
    /// </summary>
    public void SetActiveTile(bool active)
    {
        if (canvasGroup == null)
        {
            canvasGroup = GetComponent<CanvasGroup>();
        }

        canvasGroup.alpha = active ? 1.0f : 0.0f;
        canvasGroup.interactable = active;
        ShowLoadingIcon(active);
    }
}
