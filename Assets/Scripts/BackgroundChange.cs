using PrivaNia.Downloads;
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class BackgroundChange : Manager<BackgroundChange>
{
    /// <summary> image that will be used for this specific instance of BackgroundChange </summary> 
    private Image image;

    /// <summary> The id to the background the client wants to download </summary>
    private int backgroundId = 1;

    /// <summary> Bool that keeps track if a backgroundImage is downloaded </summary>
    private bool isBackgroundDownloaded;

    /// <summary> The ID of the downloaded Background </summary>
    private int downloadedId;

    /// <summary> Holds the downloaded backround </summary>
    private Sprite downloadedBackground;

    /// <summary> bool that keeps track how if the background is changed on build </summary>
    private bool hasDownloadedChanged;

    /// <summary> holds a reference to the image </summary>
    public override void InitializeOnAwake()
    {
        // get the image and cast it as an image type
        image = GetComponent<Image>();
    }

    /// <summary> Changes the background image depending on the ID</summary>
    ///<param name="backgroundID"> The ID of the background the player wants to use </param> 
    public void ChangeBackground(int backgroundID)
    {
        // If the downloaded background has changed, we always want to change it
        // This is the case when the client changes the background forecfully
        // This if statement smells but it is short
        if ((hasDownloadedChanged && backgroundID == 999) == false)
        {
            // Check if is not the same as current background because then loading will be pointless
            if (backgroundID == backgroundId || backgroundID == -1) { return; }
        }

        // we don't want to come back to the same background after switch back, we need 1 time action.
        hasDownloadedChanged = false;

        // get the sprite for this images not yet
        Sprite loadedBackground;

        // Calls with the current id or -1 return early above. The exception is 999 right after a
        // fresh download, which reloads the new image. The flag is then cleared so that later 999
        // calls are skipped again.
        switch (backgroundID)
        {
            // ID id equal to 0
            case 0:
                loadedBackground = Resources.Load<Sprite>("Backgrounds/AbstractBlue");
                break;
            case 1:
                loadedBackground = Resources.Load<Sprite>("Backgrounds/Background");
                break;
            case 2:
                loadedBackground = Resources.Load<Sprite>("Backgrounds/GraySurface");
                break;
            case 3:
                loadedBackground = Resources.Load<Sprite>("Backgrounds/Lightway");
                break;
            case 4:
                loadedBackground = Resources.Load<Sprite>("Backgrounds/Neon");
                break;
            case 5:
                loadedBackground = Resources.Load<Sprite>("Backgrounds/Painting");
                break;
            case 6:
                loadedBackground = Resources.Load<Sprite>("Backgrounds/UnderTheSea");
                break;
            case 999:
                // The first 999 request only starts loading menubackground.jpg. loadBackgroundMenu
                // calls back here with isBackgroundDownloaded set, and backgroundId stays
                // unchanged until then.
                if (!isBackgroundDownloaded)
                {
                    // Set id to downloaded id
                    downloadedId = 999;

                    // Load the stored background, it changes the background when done
                    StartCoroutine(Instance.loadBackgroundMenu());
                    // Returns here instead of reaching the null check below; the switch happens
                    // when loading finishes.
                    return;
                }
                else
                {
                    loadedBackground = downloadedBackground;
                }
                break;
            // Special number for the testing career
            case 100:
                loadedBackground = Resources.Load<Sprite>("Backgrounds/bravivo");
                break;
            // VR-Woning
            case 101:
                loadedBackground = Resources.Load<Sprite>("Backgrounds/VR-Woning-Menu");
                break;
            // VR-Sport
            case 102:
                loadedBackground = Resources.Load<Sprite>("Backgrounds/VR-Sport-Menu");
                break;
            case 103:
                loadedBackground = Resources.Load<Sprite>("Backgrounds/Teldedex-Menu");
                break;
            // Black background
            case 104:
                loadedBackground = Resources.Load<Sprite>("Backgrounds/Black-Menu");
                break;
            // Unknown ids fall back to the same image as id 1.
            default:
                loadedBackground = Resources.Load<Sprite>("Backgrounds/Background");
                break;
        }

        // Check if the loaded background is null and return if it is
        if (loadedBackground == null) { return; }

        // free up the white background to be able to use another
        Resources.UnloadAsset(image.sprite);

        // save new id
        backgroundId = backgroundID;
        // Set the right background
        image.sprite = loadedBackground;

        // This needs to be called, background doesnt look good otherwise
        ResizeBackground(loadedBackground);

        // Don't use up memory when not needed
        Resources.UnloadUnusedAssets();
    }

    /// <summary> This method is called to load menubackground.jpg of the account </summary>
    public IEnumerator loadBackgroundMenu()
    {
        // Location, where the mainmenu is
        string localURL = Application.persistentDataPath + "/menubackground.jpg";
        // is there a background for the menu?
        if (!File.Exists(localURL))
        {
            // our work is done
            yield break;
        }

        // The "www.unity3d docs" says to put your WWW object in a using statement
        using (WWW wwwBackground = new WWW("file:///" + localURL))
        {
            // wait for downloading data of menubackground
            yield return wwwBackground;
            // A missing file or a read error ends silently and leaves the current background in
            // place.
            if (!string.IsNullOrEmpty(wwwBackground.error))
            {
                yield break;
            }

            // fetch texture from WWW object
            Texture2D backgroundTexture = wwwBackground.texture;
            if (backgroundTexture == null)
            {
                Debug.LogError("menu background Texture is null\n" + localURL);
                yield break;
            }

            backgroundTexture.name = Path.GetFileName(localURL);

            // The sprite covers the whole texture with its pivot at the centre.
            Sprite menuSprite = Sprite.Create(backgroundTexture, new Rect(0, 0, backgroundTexture.width, backgroundTexture.height), new Vector2(0.5f, 0.5f));
            if (menuSprite == null)
            {
                Debug.LogError("menuSprite is null\n" + localURL);
                yield break;
            }

            // Stored before calling ChangeBackground, which reads downloadedBackground for id 999.
            downloadedBackground = menuSprite;
            isBackgroundDownloaded = true;

            // change background
            ChangeBackground(downloadedId);
        }
    }

    /// <summary> Downloads the background from account with given ID </summary>
    /// <param name="id"> ID of the background needed to download </param> 
    public IEnumerator GetMenuBackgroundFromWeb(int id)
    {
        // Location, where the mainmenu is
        string webURL = Settings.Instance.BaseURL + Settings.Instance.AccountGUID + "/menubackground.jpg";
        // Location, where the mainmenu will be saved locally
        string localURL = Application.persistentDataPath + "/menubackground.jpg";

        if (Debug.isDebugBuild)
        {
            Debug.Log(string.Format("Getting MenuBackground from web:\n{0}", webURL));
        }

        string error = null;
        // The error callback is the only failure signal checked once IsDone is true.
        Downloader dld = Downloader.New(null, s => error = s,
            new DownloaderArgs[] { new DownloaderArgs(localURL, webURL,
                Path.Combine(Application.temporaryCachePath, "menubackground"), Mode.ToDisk) });

        while (!dld.IsDone)
            yield return null;

        if (!string.IsNullOrEmpty(error))
        {
            Debug.LogErrorFormat("Couldn't get the MenuBackground from web ({0})", error);
            yield break;
        }

        // For other ids the file is only cached for later, and the background is not switched.
        if (id != 999)
        {
            yield break;
        }
        // Set downloadedID here
        downloadedId = id;
        // Lets ChangeBackground(999) bypass its same-id check, so the new image replaces one
        // already shown.
        hasDownloadedChanged = true;

        StartCoroutine(Instance.loadBackgroundMenu());
    }

    /// <summary>
    /// Property Hidden from inspector to change the background
    /// </summary>
    public string DebugChangeBackground
    {
        set
        {
            if (string.IsNullOrEmpty(value)) { return; }
            // Int32.Parse throws on non-numeric text.
            ChangeBackground(Int32.Parse(value));
        }
    }

    /// <summary>
    /// This method resizes the background no matter what resolution, so it fits the canvas.
    /// </summary>
    /// <param name="sprite"> The Background's sprite</param>
    private void ResizeBackground(Sprite sprite)
    {
        float spriteHeight = sprite.textureRect.height;
        float spriteWidth = sprite.textureRect.width;
        MainUI mainUI = MainUI.Instance;

        //get the UI's screen height
        float screenHeight = mainUI.CanvasSize.y;

        // Scales so the height matches the canvas and the width keeps the aspect ratio. Example: a
        // 1920x1080 sprite on a 720-high canvas gets factor 0.667 and size 1280x720.
        float heightFactor = screenHeight / spriteHeight;
        float newHeight = spriteHeight * heightFactor;
        float newWidth = spriteWidth * heightFactor;

        GetComponent<RectTransform>().sizeDelta = new Vector2(newWidth, newHeight);
    }
}
