using UnityEngine;

/// <summary>
/// The device and the build the scene is made for: what the player's arguments (or a test) choose.
/// </summary>
public class PlayerOptions
{
    /// <summary>Application.persistentDataPath.</summary>
    public string DataFolder;

    /// <summary>Settings' BaseURL (the content host), e.g. http://127.0.0.7/</summary>
    public string BaseURL;

    /// <summary>Settings' WebRequestURL (the API), e.g. http://127.0.0.7/api/?request=</summary>
    public string WebRequestURL;

    /// <summary>The customer's account GUID.</summary>
    public string AccountGUID;

    /// <summary>Settings' bootToFirstContent: open the first VR content instead of the menu.</summary>
    public bool BootToFirstContent;

    /// <summary>A tablet (9.7 inch) instead of a phone (4.6 inch).</summary>
    public bool Tablet;

    public bool Gyroscope = true;

    /// <summary>On the mobile data network instead of a local (WiFi) network.</summary>
    public bool MobileData;

    public SystemLanguage Language = SystemLanguage.English;

    /// <summary>Settings.UsePrepackagedClientMovieSplash: StreamingAssets/SplashScreen.mp4.</summary>
    public bool PackagedVideoSplash;

    /// <summary>Settings.UseZenvoDexMovieSplash: the full screen ZenvoDex movie before the client's splash.</summary>
    public bool ZenvoDexSplash;

    /// <summary>Application.productName, shown in the menu's app bar.</summary>
    public string ProductName = "VR Viewer";

    /// <summary>Seconds each packaged splash image is shown (the inspector's TimeToShow).</summary>
    public float SplashTime = 2f;
}
