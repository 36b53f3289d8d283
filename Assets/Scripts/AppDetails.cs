using System.Collections;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

public class AppDetails : MonoBehaviour
{
    /// <summary>
    /// Start function for AppDetails
    /// </summary>
    public IEnumerator InitializeAppDetails()
    {
        // Waits for the XML step, but the animator flag is set whether or not data loaded. Asset
        // downloads started by InitializeData are not awaited.
        yield return StartCoroutine(UpdateXML());

        AppInitialization appInit = Manager<AppInitialization>.Instance;

        appInit.AppInitAnimator.SetBool(AppInitialization.LoadedAppDetailsIndex, true);
    }

    /// <summary>
    /// Read the given string document
    /// </summary>
    /// <param name="doc"></param>
    /// <returns></returns>
    static Data ReadAppData (string doc)
    {
        if (string.IsNullOrEmpty(doc))
        {
            Debug.LogError("App Document data is null or empty");
            return null;
        }

        Data data = null;

        var serializer = new XmlSerializer(typeof(AppDetails.Data));
        // DTDs are ignored and no external resources are resolved while reading.
        var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };

        // XmlSerializer throws InvalidOperationException when the document does not match Data,
        // and XmlException covers malformed text; both return null.
        try
        {
            using (StringReader reader = new StringReader(doc))
            using (XmlReader xmlReader = XmlReader.Create(reader, readerSettings))
            {
                data = (Data)serializer.Deserialize(xmlReader);
            }
        } catch (XmlException xml)
        {
            Debug.LogError(xml.Message);
            return null;
        } catch (System.InvalidOperationException invalid)
        {
            Debug.LogError(invalid.Message);
            return null;
        }

        return data;
    }

    /// <summary>
    /// Read data only when in editor
    /// </summary>
    /// <param name="doc"></param>
    /// <returns></returns>
    public static Data ReadAppDataEditor (string doc)
    {
        // Outside the editor this always returns null without parsing.
        if (!Application.isEditor)
        {
            return null;
        }

        return ReadAppData(doc);
    }

    /// <summary>
    /// Starts the coroutine for updating the appdetails xml
    /// </summary>
    public void UpdateAppDetailsXML()
    {
        StartCoroutine(UpdateXML());
    }

    /// <summary>
    /// Picks one of three paths from the last connection result and whether AppDetails.xml is
    /// cached. Offline with no cache, none of them runs and nothing is initialized.
    /// </summary>
    IEnumerator UpdateXML ()
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("<color=red>Starting Update AppDetails.xml</color>");
        }

        string webURL = string.Empty;
        // EnforceAppDetailsURL replaces the account-based request with a fixed URL.
        if (Manager<Settings>.Instance.EnforceAppDetailsURL)
        {
            webURL = Manager<Settings>.Instance.OvrAppDetailsURL;
        } else
        {
            webURL = Manager<Settings>.Instance.WebRequestURL + "getappdetails&cid=" + Manager<Settings>.Instance.AccountGUID;
        }
        string localURL = Application.persistentDataPath + "/AppDetails.xml";

        // Check if we are available locally
        bool isCached = Manager<Cache>.Instance.IsAvailableFromDisk(localURL);

        // If our network connection is good and we have a local copy 
        if (Settings.LastConnectionSuccessful && isCached)
        {
            string webDocument = string.Empty;
            yield return StartCoroutine(DownloadUtil.DownloadXmlDocument(webURL, (x) => webDocument = x));

            string localDocument = string.Empty;
            yield return StartCoroutine(DownloadUtil.DownloadXmlDocument(localURL, (x) => localDocument = x, true));

            Data webData = ReadAppData(webDocument);
            Data localData = ReadAppData(localDocument);

            // Both documents must parse and carry no error to be compared. Otherwise the cached
            // copy is used whenever it parsed, even if the server was unreachable or answered with
            // an error.
            if (webData != null && localData != null && string.IsNullOrEmpty(webData.Error) && string.IsNullOrEmpty(localData.Error))
            {
                // Any changed timestamp makes the whole document stale. Stale cached assets are
                // deleted before InitializeData, so it finds them missing and downloads the new
                // versions.
                if (!IsDataUpToDate(webData, localData))
                {
                    // Delete all old data
                    if (!string.IsNullOrEmpty(localData.Logo.Timestamp) && string.IsNullOrEmpty(webData.Logo.Timestamp))
                    {
                        Manager<Cache>.Instance.DeleteFile(Application.persistentDataPath + "/menulogo." + localData.Logo.Extension);
                    }
                    else if (localData.Logo.Timestamp != webData.Logo.Timestamp)
                    {
                        Manager<Cache>.Instance.DeleteFile(Application.persistentDataPath + "/menulogo." + localData.Logo.Extension);
                    }

                    // Deleted only when both documents give a sphere timestamp and they differ.
                    if (localData.SphereBackground != null && webData.SphereBackground != null &&
                        !string.IsNullOrEmpty(localData.SphereBackground.Timestamp) &&
                        !string.IsNullOrEmpty(webData.SphereBackground.Timestamp) &&
                        localData.SphereBackground.Timestamp != webData.SphereBackground.Timestamp)
                    {
                        Manager<Cache>.Instance.DeleteFile(Application.persistentDataPath + "/spherebackground.jpg");
                    }

                    if (localData.MenuBackground.Timestamp != webData.MenuBackground.Timestamp)
                    {
                        Manager<Cache>.Instance.DeleteFile(Application.persistentDataPath + "/menubackground.jpg");
                    }

                    // Both splash formats are removed, whether the server dropped the splash or
                    // changed it, since the new one may use the other extension.
                    if (!string.IsNullOrEmpty(localData.SplashScreen.Timestamp) && string.IsNullOrEmpty(webData.SplashScreen.Timestamp))
                    {
                        Manager<Cache>.Instance.DeleteFile(Application.persistentDataPath + "/SplashScreen.mp4");
                        Manager<Cache>.Instance.DeleteFile(Application.persistentDataPath + "/SplashScreen.jpg");
                    }
                    else if (!string.IsNullOrEmpty(localData.SplashScreen.Timestamp) && !string.IsNullOrEmpty(webData.SplashScreen.Timestamp) &&
                        localData.SplashScreen.Timestamp != webData.SplashScreen.Timestamp)
                    {
                        Debug.Log("SplashScreen is old, deleting it");
                        Manager<Cache>.Instance.DeleteFile(Application.persistentDataPath + "/SplashScreen.jpg");
                        Manager<Cache>.Instance.DeleteFile(Application.persistentDataPath + "/SplashScreen.mp4");
                    }

                    // Saved so the next start compares against this version.
                    Manager<Cache>.Instance.WriteToDisk(localURL, webDocument);
                    InitializeData(webData);
                    if (Debug.isDebugBuild)
                    {
                        Debug.Log("AppDetails is updated and initialized");
                    }
                }
                else
                {
                    InitializeData(localData);
                }
            } else if (localData != null)
            {
                InitializeData(localData);
            }
            
            yield break;
        }

        // If our connection is good, and we have no local copy
        if (Settings.LastConnectionSuccessful && !isCached)
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogWarning("Can't update XML There is no Local yet, Downloading it now.");
            }

            // Download
            string webDocument = string.Empty;
            yield return StartCoroutine(DownloadUtil.DownloadXmlDocument(webURL, (x) => webDocument = x));

            if (!string.IsNullOrEmpty(webDocument))
            {
                Data webData = ReadAppData(webDocument);

                // A first download is accepted only with a top-level timestamp and no error;
                // otherwise nothing is written to disk.
                if (webData != null && !string.IsNullOrEmpty(webData.Timestamp) && string.IsNullOrEmpty(webData.Error))
                {
                    // Save local
                    Manager<Cache>.Instance.WriteToDisk(localURL, webDocument);
                    InitializeData(webData);
                }
                else if (webData != null && !string.IsNullOrEmpty(webData.Error))
                {
                    Debug.LogError("AppDetails XML Error: " + webData.Error);
                }
                else
                {
                    Debug.LogError("Webdata is null or timestamp is null, something went wrong");
                }
            } else
            {
                if (Debug.isDebugBuild)
                {
                    Debug.LogWarning("Can't download AppDetails, the webdocument string is still null or empty");
                }
            }

            yield break;
        }

        // If our connection is bad and cached, gulp load local data like a warm mug of chocolate
        if (!Settings.LastConnectionSuccessful && isCached)
        {
            string localDocument = string.Empty;
            yield return StartCoroutine(DownloadUtil.DownloadXmlDocument(localURL, (x) => localDocument = x, true));
            Data localData = ReadAppData(localDocument);

            // Load local only
            if (localData != null)
            {
                InitializeData(localData);
            }
        }
    }

    void InitializeData (Data appData)
    {
        string logoPath = Application.persistentDataPath + "/menulogo." + appData.Logo.Extension;
        string splashpathJpg = Application.persistentDataPath + "/SplashScreen.jpg";
        string splashpathMp4 = Application.persistentDataPath + "/SplashScreen.mp4";
        string menupath = Application.persistentDataPath + "/menubackground.jpg";
        string spherebackgroundpath = Application.persistentDataPath + "/spherebackground.jpg";

        string webLocation = Manager<Settings>.Instance.BaseURL + Manager<Settings>.Instance.AccountGUID + "/";

        bool isLogoCached = Manager<Cache>.Instance.IsAvailableFromDisk(logoPath);
        bool isSplashScreenJpgCached = Manager<Cache>.Instance.IsAvailableFromDisk(splashpathJpg);
        bool isSplashScreenMp4Cached = Manager<Cache>.Instance.IsAvailableFromDisk(splashpathMp4);
        bool isMenuBackgroundCached = Manager<Cache>.Instance.IsAvailableFromDisk(menupath);
        bool isSphereBackgroundCached = Manager<Cache>.Instance.IsAvailableFromDisk(spherebackgroundpath);

        bool doesLogoExists = !string.IsNullOrEmpty(appData.Logo.Timestamp);
        bool doesLogoExtensionExists = !string.IsNullOrEmpty(appData.Logo.Extension);

        Manager<LogoManager>.Instance.LogoExtension = appData.Logo.Extension;

        // A cached logo loads from disk; a web logo also needs an extension to build its URL.
        if (isLogoCached && doesLogoExists)
        {
            StartCoroutine(Manager<LogoManager>.Instance.GetAndSetLogo(logoPath, true));
        } else if (!isLogoCached && doesLogoExists && doesLogoExtensionExists)
        {
            StartCoroutine(Manager<LogoManager>.Instance.GetAndSetLogo(webLocation + "menulogo." + appData.Logo.Extension, false));
        }
        else
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogWarning("Logo could not be loaded, not locally available, might have no logo available at all.");
            }
        }

        // Splash screen
        if (!string.IsNullOrEmpty(appData.SplashScreen.Timestamp))
        {
            // A missing extension is treated as jpg. Only missing splash files are fetched; cached
            // ones are left as they are.
            if (string.IsNullOrEmpty(appData.SplashScreen.Extension) || appData.SplashScreen.Extension == "jpg")
            {
                if (!isSplashScreenJpgCached)
                {
                    StartCoroutine(Manager<SplashManager>.Instance.GetImageSplashFromWeb());
                }
            }
            else if (appData.SplashScreen.Extension == "mp4")
            {
                if (!isSplashScreenMp4Cached)
                {
                    StartCoroutine(Manager<SplashManager>.Instance.GetVideoSplashFromWeb());
                }
            }
        }

        // Only a missing menu background is fetched; GetMenuBackgroundFromWeb applies it itself
        // when the id is 999.
        if (!isMenuBackgroundCached && appData.MenuBackground != null && !string.IsNullOrEmpty(appData.MenuBackground.Timestamp))
        {
            StartCoroutine(Manager<BackgroundChange>.Instance.GetMenuBackgroundFromWeb(appData.BackgroundID));
        }

        /// Check background id
        if (appData.BackgroundID != 999 || (appData.BackgroundID == 999 && isMenuBackgroundCached))
        { 
           // Id 999 uses menubackground.jpg, so it is applied here only when cached; otherwise the
           // download above applies it. BackgroundID is -1 when absent, which ChangeBackground
           // ignores.
           Manager<BackgroundChange>.Instance.ChangeBackground(appData.BackgroundID);
        }

        // Downloads the sphere background when missing and loads it from disk when cached; without
        // a timestamp neither happens.
        if (!isSphereBackgroundCached && appData.SphereBackground != null && !string.IsNullOrEmpty(appData.SphereBackground.Timestamp))
        {
            StartCoroutine(Manager<SphereBackgroundManager>.Instance.GetSphereBackgroundFromWeb());
        } else if (isSphereBackgroundCached && appData.SphereBackground != null && !string.IsNullOrEmpty(appData.SphereBackground.Timestamp))
        {
            StartCoroutine(Manager<SphereBackgroundManager>.Instance.loadSphereBackground());
        }

        // Set the colors
        if (Manager<ColorManager>.Instance != null)
        {
            // An empty hex takes the default here; a malformed one takes it inside HexToColor.
            if (!string.IsNullOrEmpty(appData.Colors.MenuColorHex))
            {
                Manager<ColorManager>.Instance.MenuWindowColor = appData.Colors.MenuColor;
            }
            else
            {
                Manager<ColorManager>.Instance.MenuWindowColor = Manager<ColorManager>.Instance.DefaultMenuWindowColor;
            }
            if (!string.IsNullOrEmpty(appData.Colors.FontColorHex))
            {
                Manager<ColorManager>.Instance.TextColor = appData.Colors.FontColor;
            }
            else
            {
                Manager<ColorManager>.Instance.TextColor = Manager<ColorManager>.Instance.DefaultTextColor;
            }
            if (!string.IsNullOrEmpty(appData.Colors.BackgroundColorHex))
            {
                Manager<ColorManager>.Instance.BackgroundColor = appData.Colors.BackgroundColor;
            }
            else
            {
                Manager<ColorManager>.Instance.BackgroundColor = Manager<ColorManager>.Instance.DefaultBackgroundColor;
            }
        }
        else
        {
            Debug.LogError("ColorManager is null at the moment");
        }
    }

    /// <summary>
    /// Returns false if any timestamp differs, the document's own included. This is ordinal string
    /// equality, so "5" against "05" counts as changed. A missing sphere background compares as
    /// null, so adding or removing one also counts.
    /// </summary>
    bool IsDataUpToDate (Data webData, Data localData)
    {
        bool isUpToDate = true;

        if (localData.Logo.Timestamp != (webData.Logo.Timestamp))
        {
            isUpToDate = false;
        }

        if (localData.SplashScreen.Timestamp != webData.SplashScreen.Timestamp)
        {
            isUpToDate = false;
        }

        if (localData.MenuBackground.Timestamp != webData.MenuBackground.Timestamp)
        {
            isUpToDate = false;
        }

        string localSphereTimestamp = localData.SphereBackground != null ? localData.SphereBackground.Timestamp : null;
        string webSphereTimestamp = webData.SphereBackground != null ? webData.SphereBackground.Timestamp : null;
        if (localSphereTimestamp != webSphereTimestamp)
        {
            isUpToDate = false;
        }

        if (localData.Timestamp != webData.Timestamp)
        {
            isUpToDate = false;
        }

        return isUpToDate;
    }

    #region All these might not need to be static

    /// <summary>
    /// False both for an unreadable document and for one without a custom splash; only the first is
    /// logged as an error.
    /// </summary>
    public static bool HasSplashTimestamp(Data data)
    {
        if (data == null || !string.IsNullOrEmpty(data.Error))
        {
            Debug.LogError("App Details not readable, can't get splash screen timestamp");
            return false;
        }

        if (string.IsNullOrEmpty(data.SplashScreen.Timestamp))
        {
            Debug.Log("<color=blue>Client has not uploaded a custom splash</color>");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns empty when unreadable or without a splash; otherwise returns the extension, which is
    /// null if its element is missing.
    /// </summary>
    public static string GetSplashExtension (Data data)
    {
        if (data == null || !string.IsNullOrEmpty(data.Error))
        {
            return string.Empty;
        }

        if (string.IsNullOrEmpty(data.SplashScreen.Timestamp))
        {
            return string.Empty;
        }

       return  data.SplashScreen.Extension;
    }

    public static bool HasLogoTimestamp(Data data)
    {
        if (data == null || !string.IsNullOrEmpty(data.Error))
        {
            Debug.LogError("App Details not readable, can't get Logo timestamp");
            return false;
        }

        if (string.IsNullOrEmpty(data.Logo.Timestamp))
        {
            Debug.Log("<color=blue>Client has not uploaded a custom Logo</color>");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Editor only; always builds the account request and ignores EnforceAppDetailsURL.
    /// </summary>
    public static string GetAppDetailsXMLEditor()
    {
        Settings settingsInstance = Manager<Settings>.EditorInstance;
        string postURL = settingsInstance.WebRequestURL + "getappdetails&cid=" + settingsInstance.AccountGUID;
        string xml = string.Empty;

        DownloadUtil.DownloadTextDocumentEditor(postURL, out xml);

        return xml;
    }
    #endregion

    #region App Details


    [System.Serializable]
    [XmlRoot(ElementName ="data")]
    public class Data
    {
        [XmlElement(ElementName ="timestamp")]
        public string Timestamp;
        [XmlElement(ElementName = "logo")]
        public Logo Logo;
        [XmlElement(ElementName = "splashscreen")]
        public SplashScreen SplashScreen;
        [XmlElement(ElementName = "colors")]
        public Colors Colors;
        /// <summary>
        /// Only MenuBackground is pre-created, so it stays non-null when its element is absent.
        /// Logo, SplashScreen and Colors are read without checks, so the document must contain
        /// them.
        /// </summary>
        [XmlElement(ElementName = "menubackground")]
        public MenuBackground MenuBackground = new MenuBackground();
        [XmlElement(ElementName = "spherebackground")]
        public SphereBackground SphereBackground;
        [XmlElement(ElementName = "error")]
        public string Error;
        /// <summary>
        /// Stays -1 when the element is absent; ChangeBackground treats -1 as no change.
        /// </summary>
        [XmlElement(ElementName = "backgroundid")]
        public int BackgroundID = -1;
    }

    [System.Serializable]
    public class Logo
    {
        [XmlElement(ElementName ="timestamp")]
        public string Timestamp;
        [XmlElement(ElementName =("extension"))]
        public string Extension;
    }

    [System.Serializable]
    public class SphereBackground
    {
        [XmlElement(ElementName = "timestamp")]
        public string Timestamp;
    }

    [System.Serializable]
    public class SplashScreen
    {
        [XmlElement(ElementName = "timestamp")]
        public string Timestamp;
        [XmlElement(ElementName = "extension")]
        public string Extension;
    }

    [System.Serializable]
    public class MenuBackground
    {
        [XmlElement(ElementName = "timestamp")]
        public string Timestamp;
    }

    [System.Serializable]
    public class Colors
    {
        [XmlElement(ElementName = "backgroundcolor")]
        public string BackgroundColorHex;
        [XmlElement(ElementName = "fontcolor")]
        public string FontColorHex;
        [XmlElement(ElementName = "menucolor")]
        public string MenuColorHex;

        ColorManager colorManagerInstance { get { return Manager<ColorManager>.Instance; } }

        public Color BackgroundColor { get { return HexToColor(BackgroundColorHex, colorManagerInstance.DefaultBackgroundColor); } }
        public Color FontColor { get { return HexToColor(FontColorHex, colorManagerInstance.DefaultTextColor); } }
        public Color MenuColor { get { return HexToColor(MenuColorHex, colorManagerInstance.DefaultMenuWindowColor); } }

        /// <summary>
        /// Strips every '#', then needs at least six characters. Only the first six are read, so an
        /// alpha pair is ignored and alpha is always 1. Example: "#FF8000" gives (1, 0.502, 0, 1).
        /// </summary>
        Color HexToColor(string hex, Color defaultColor)
        {
            if (!string.IsNullOrEmpty(hex) && hex.StartsWith("#"))
            {
                hex = hex.Replace("#", string.Empty);
            }

            if (string.IsNullOrEmpty(hex) || hex.Length < 6)
            {
                return defaultColor;
            }

            int r, g, b;

            // Non-hex digits raise FormatException, which returns the default colour.
            try
            {
                r = int.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
                g = int.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
                b = int.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
            }
            catch (System.FormatException ex)
            {
                Debug.LogError(ex.Message);
                return defaultColor;
            }

            return new Color(r / 255.0f, g / 255.0f, b / 255.0f, 1.0f);
        }

    }
    #endregion
}
