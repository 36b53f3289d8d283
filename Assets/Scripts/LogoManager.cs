using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shares one logo sprite across every Image in LogoHolders.
/// </summary>
public class LogoManager : Manager<LogoManager>
{
    #region Fields

    [SerializeField]
    private Sprite defaultLogo;

    [HideInInspector]
    public string LogoExtension;

    public List<Image> LogoHolders = new List<Image>();    

    /// <summary>
    /// Whether the logo asset was unloaded
    /// </summary>
    private static bool unloadedLogoAsset;
    
    #endregion

    #region Methods

    public override void InitializeOnAwake() { }

    /// <summary>
    /// Unloads the logo if available
    /// </summary>
    private void UnloadLogo()
    {
        // The flag is static, so only the first call in the process uses Resources.UnloadAsset,
        // which works on loaded assets. Later calls Destroy the textures, as runtime textures from
        // Sprite.Create can only be released that way.
        if (!unloadedLogoAsset)
        {
            if(Debug.isDebugBuild)
            {
                Debug.Log("Unloading Logo Asset");
            }
            LogoHolders.Where(x => x != null && x.sprite != null && x.sprite.texture != null).ToList().ForEach(x => {
                Resources.UnloadAsset(x.sprite.texture);
                x.sprite = null;
            });
            unloadedLogoAsset = true;
        }
        else
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("Destroying Logo Asset");
            }
            LogoHolders.Where(x => x != null && x.sprite != null).ToList().ForEach(x => {
                Destroy(x.sprite.texture);
                x.sprite = null;
            });
            System.GC.Collect();
        }
    }

    /// <summary>
    /// Unloads the logo if available only used inside the Unity
    /// Editor
    /// </summary>
    private void UnloadLogoEditor()
    {
        if (!Application.isEditor)
            return;

        LogoHolders.Where(x => x != null && x.sprite != null && x.sprite.texture != null).ToList().ForEach(x => {
            Resources.UnloadAsset(x.sprite.texture);
            x.sprite = null;
        });
    }

    /// <summary>
    /// Sets the logo or the default zenvoDex logo and
    /// frees up memory for previously stored logo in the inspector
    /// </summary>
    /// <param name="sprite"></param>
    public void SetLogoOrDefaultEditor(Sprite sprite)
    {
        if (!Application.isEditor)
            return;

        // A null sprite falls back to defaultLogo.
        if (sprite == null)
        {
            Debug.LogWarning("The given sprite was null, setting ZenvoDex Default logo");
            UnloadLogoEditor();
            LogoHolders.ForEach(x => x.sprite = defaultLogo);
        }
        else
        {
            UnloadLogoEditor();
            LogoHolders.ForEach(x => x.sprite = sprite);
        }            
    }

    /// <summary>
    /// Downloads the logo in the background. This will saved in cache,
    /// so no need to specify a local
    /// </summary>
    /// <param name="url"></param>
    /// <returns></returns>
    public IEnumerator GetLogoFromWeb(string url)
    {
        var logoList = new List<Texture2D>();
        yield return StartCoroutine(DownloadUtil.DownloadTexture(url, logoList, false));

        // DownloadTexture fills the list. An empty list means nothing was obtained.
        if (logoList.Count <= 0)
        {
            yield break;
        }

        Texture2D logoTexture = logoList.FirstOrDefault();
        // Cached only when an extension is set. For example, "png" gives
        // persistentDataPath/menulogo.png, which Cache encodes as PNG. Any other extension is
        // encoded as JPG.
        if (logoTexture != null && !string.IsNullOrEmpty(LogoExtension))
        {
            Cache.Instance.WriteToDisk(string.Format("{0}/menulogo.{1}", Application.persistentDataPath, LogoExtension), logoTexture);
        }
    }

    /// <summary>
    /// Downloads the vendor logo and puts it in the sprite holder
    /// </summary>
    /// <param name="url"> The url to the logo image </param>
    /// <returns></returns>
    public IEnumerator GetAndSetLogo(string url, bool local)
    {
        var logoList = new List<Texture2D>();
        yield return StartCoroutine(DownloadUtil.DownloadTexture(url, logoList, local));

        if (logoList.Count > 0)
        {
            var logoTexture = logoList.FirstOrDefault();

            if (logoTexture == null)
            {
                yield break;
            }

            // The rect covers the whole texture. Pivot (0,1) is the top-left corner.
            var logoSprite = Sprite.Create(logoTexture,
                new Rect(0.0f, 0.0f, logoTexture.width, logoTexture.height),
                new Vector2(0.0f, 1.0f));

            SetLogoSprite(logoSprite);

            // Only web loads are written, to the same menulogo path that GetLogoFromWeb uses.
            if (!local)
            {
                Cache.Instance.WriteToDisk(Application.persistentDataPath + "/menulogo." + LogoExtension, logoTexture);
            }
        }
        else
        {
            Debug.LogError("Can't download Logo, check the download link\n" + url);
        }
    }

    /// <summary>
    /// Unloads the logo with the given url and replaces it with a new sprite
    /// </summary>
    /// <param name="logoSprite"></param>
    private void SetLogoSprite(Sprite logoSprite)
    {
        // Execution continues after the log, so a null sprite unloads the old logo and leaves the
        // holders empty.
        if(logoSprite == null)
        {
            Debug.LogError("Logo Sprite was null when setting logo sprite");
        }

        // Must run before assigning, so the old texture is released and not the new one.
        UnloadLogo();
        LogoHolders.Where(x => x != null).ToList().ForEach(x => {
            x.sprite = logoSprite;
        });
    }

    #endregion
}
