using System;
using System.Collections;
using System.Linq;
using System.Net;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Collections.Generic;
using PrivaNia.Downloads;
using System.Text;
using Lanneza;

/// <summary>
/// Contains all settings.
/// </summary>
public class Settings : Manager<Settings>
{
    /// <summary>
    /// When true, IsConnected reports offline unless the device reaches the network via local area
    /// network. It is persisted as a "True"/"False" string under "WifiOnly".
    /// </summary>
    public static bool WiFiOnly;

    #region Languages

    public SystemLanguage DefaultLanguage;
    public bool OverrideLanguage;
    public SystemLanguage OverrideLanguageType;

    #endregion

    #region Splash screen

    public bool UseZenvoDexMovieSplash;
    public bool UsePrepackagedClientMovieSplash;

    #endregion

    #region VR Menu Settings
    public static bool UseThreeDSound = true;
    public static bool UseSubtitles = true;
    public bool VRMenuButtonsAlwaysOn;
    #endregion

    public bool SkipIntro;

    //Get data from local storage. Set to false to get it from Web Api. (if you want third party data for example)
    [SerializeField]
    private bool forceLocalData;

    //Client specific enforces
    [SerializeField]
    private bool enforceAppDetailsURL;
    [SerializeField]
    private string ovr_AppDetailsURL;
    [SerializeField]
    private bool enforceContactDetailsURL;
    [SerializeField]
    private string ovr_ContactDetailsURL;
    [SerializeField]
    private bool enforceHotspotsURL;
    [SerializeField]
    private string ovr_HotspotsURL;
    [SerializeField]
    private bool enforceLanguagesURL;
    [SerializeField]
    private string ovr_LanguagesURL;
    [SerializeField]
    private bool enforceVRImagesURL;
    [SerializeField]
    private string ovr_VRImagesURL;

    //Images base URL
    [SerializeField]
    private string baseURL = "http://test.vrapp.example/";

    [SerializeField]
    private string iconsBaseURL = "http://test.vrapp.example/Icons/VRApp/";

    //Client settings
    [SerializeField]
    private string accountGUID;

    /// <summary>
    /// Should the app avoid the Start Page? If this is true, or the content is marked as BootToFirst it will load the first content 
    /// it finds instead of the language selection / start page.
    /// This can be useful for boot to VR kiosk style applications.
    /// </summary>
    [SerializeField]
    private bool bootToFirstContent;

    [SerializeField]
    private string buildDate = "manual build";

    [SerializeField]
    private RadioGroup headtracking;

    [SerializeField]
    private string webRequestURL;

    [SerializeField]
    private ToggleGroup videoQualityToggleGroup;
    /// <summary>
    /// The position in this list is the TargetVideoResolutionSuffix value. It is stored by that
    /// number under "VideoQuality", so toggle order must match enum order.
    /// </summary>
    private List<Toggle> videoQualityToggles;

    [SerializeField]
    private TargetVideoResolutionSuffix videoQualitySuffix = TargetVideoResolutionSuffix._1440p;

    /// <summary>
    /// Does the device have a gyroscope
    /// </summary>
    public static bool SupportsGyroscope;

    [SerializeField]
    private Toggle wiFiToggle;
    [SerializeField]
    private Toggle ThreeDimensionalSound;
    [SerializeField]
    private Toggle VRVideoSubtitleToggle;
    [SerializeField]
    private Toggle VRMenuButtonsAlwaysOnToggle;

    public static bool IsTablet;
    public static bool LastConnectionSuccessful;
    private static string serverURL;

    #region Properties

    public static string PersistentDataPath
    {
        get;
        set;
    }

    #endregion

    /// <summary>
    /// The toggle list has to be built before LoadSettings, which indexes it with the stored video
    /// quality.
    /// </summary>
    public override void InitializeOnAwake()
    {
        // Initialize the toggle list
        videoQualityToggles = videoQualityToggleGroup.GetComponentsInChildren<Toggle>(true).ToList();

        // Load settings when going to the main scene (In Awake, so we can set the settings before startup)
        LoadSettings();

        // Check to see if the app is running on a tablet (Used for loading the right TranslationTables)
        CheckTabletMode();


        SupportsGyroscope = SystemInfo.supportsGyroscope;
    }

    /// <summary>
    /// Estimates the screen diagonal in inches. For example, 1080x1920 at 420 dpi gives 2.57 x
    /// 4.57, a diagonal of about 5.2, so this is not a tablet. Anything outside the open range 3.5
    /// to 6.8 counts as a tablet, including an unknown DPI of 0, where the division yields
    /// infinity.
    /// </summary>
    private void CheckTabletMode()
    {
        float dpi = DPI;

        var width = Screen.width / dpi;
        var height = Screen.height / dpi;
        var diag = Mathf.Sqrt(Mathf.Pow(width, 2f) + Mathf.Pow(height, 2f));

        if (diag < 6.8f && diag > 3.5f)
            IsTablet = false;
        else
            IsTablet = true;
    }

    /// <summary>
    /// -1 means the Android value has not been read yet. After the first read it is cached; other
    /// platforms read Screen.dpi on every call.
    /// </summary>
    private static float _DPI = -1;

    public static float DPI
    {
        get
        {

            if (Application.platform == RuntimePlatform.Android)
            {
                if (_DPI == -1)
                    _DPI = (DisplayMetricsAndroid.XDPI + DisplayMetricsAndroid.YDPI) / 2f;
                return _DPI;
            }
            else
                return Screen.dpi;


        }
    }

    public static bool IsiPhonePlus
    {
        get
        {

            return false;


        }
    }

    public static IEnumerator IsConnected(System.Action<bool> isConnected)
    {
        if (string.IsNullOrEmpty(serverURL))
            serverURL = new Uri(Instance.baseURL + "/online.txt").Host;

        // With Wi-Fi-only on and no LAN reachability, it reports offline without sending anything.
        if (WiFiOnly && Application.internetReachability != NetworkReachability.ReachableViaLocalAreaNetwork)
        {
            LastConnectionSuccessful = false;
            isConnected(false);
            yield break;
        }

        using (UnityWebRequest pingRequest = UnityWebRequest.Get("http://" + serverURL + "/online.txt"))
        {
            pingRequest.Send();

            float currentTime = 0f;

            while (!pingRequest.isDone)
            {
                currentTime += Time.deltaTime;


                // The timeout counts scaled frame time, so it is about 10 seconds normally and
                // never fires while Time.timeScale is 0. Leaving via yield break disposes the
                // request through the using block.
                if (currentTime >= 10)
                {
                    LastConnectionSuccessful = false;
                    isConnected(false);
                    yield break;
                }

                yield return null;
            }


            if (pingRequest.isError)
            {
                Debug.LogError(pingRequest.error);
            }

            // Success means no error and a response code of either 200 or 0.
            isConnected(!pingRequest.isError && (pingRequest.responseCode == (long)HttpStatusCode.OK || pingRequest.responseCode == 0));
            LastConnectionSuccessful = (!pingRequest.isError && (pingRequest.responseCode == (long)HttpStatusCode.OK || pingRequest.responseCode == 0));
        }
    }

    /// <summary>
    /// Save the different settings.
    /// </summary>
    public static void SaveSettings()
    {
        Debug.Log("Saving Settings");
        // Only these three values are written here. The toggles, head tracker and video quality
        // are stored by their own setters when they change.
        PlayerPrefs.SetString("WifiOnly", WiFiOnly.ToString());
        PlayerPrefs.SetInt("CBScale", (int)CardboardScaler.ScalingPreset);

        PlayerPrefs.SetString("VROneDistortion", CardboardScaler.VROneDistortion.ToString());
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Load the different settings.
    /// </summary>
    public void LoadSettings()
    {
        Debug.Log("Loading Settings");

        // GetInt returns 0 for a missing key, so 0 keeps the current preset. A stored CardboardV2
        // is loaded as Cardboard.
        int scale = PlayerPrefs.GetInt("CBScale");

        if (scale != 0)
        {
            if (scale == (int)CardboardScaler.CBScalingPreset.CardboardV2)
                scale = (int)CardboardScaler.CBScalingPreset.Cardboard;

            CardboardScaler.ScalingPreset = (CardboardScaler.CBScalingPreset)scale;
        }

        bool bDistort = true;

        // A missing or unparseable value turns distortion on.
        if (!bool.TryParse(PlayerPrefs.GetString("VROneDistortion"), out bDistort))
            bDistort = true;

        CardboardScaler.VROneDistortion = bDistort;

        if (PlayerPrefs.HasKey("WifiOnly"))
        {
            // bool.Parse throws on anything other than the "True"/"False" text written by
            // bool.ToString.
            WiFiOnly = bool.Parse(PlayerPrefs.GetString("WifiOnly"));

            if (wiFiToggle != null)
                wiFiToggle.isOn = WiFiOnly;
            else
                Debug.LogError("WiFiToggle not assigned in Settings");
        }

        if (PlayerPrefs.HasKey("Headtracker"))
        {
            // Stored as the enum member name by SetHeadtracker; Enum.Parse throws if that name no
            // longer exists.
            CameraSwitcher.Headtracker tempHeadtracker = (CameraSwitcher.Headtracker)Enum.Parse(typeof(CameraSwitcher.Headtracker), PlayerPrefs.GetString("Headtracker"));

            CameraSwitcher.CurrentHeadTracker = tempHeadtracker;

            headtracking.SwitchToRadioButton(tempHeadtracker.ToString());
        }

        if (PlayerPrefs.HasKey("VideoQuality"))
        {
            // The stored number indexes the toggle list directly, so it must lie within the list's
            // count.
            var toggle = videoQualityToggles[PlayerPrefs.GetInt("VideoQuality")];
            toggle.isOn = true;
            //Turn off other video quality toggles
            videoQualityToggles.Where(t => t != toggle).ToList().ForEach(t => t.isOn = false);
        }

        if (PlayerPrefs.HasKey("3DSound"))
            ThreeDimensionalSound.isOn = bool.Parse(PlayerPrefs.GetString("3DSound", "true"));

        if (PlayerPrefs.HasKey("UseSubtitles"))
            VRVideoSubtitleToggle.isOn = bool.Parse(PlayerPrefs.GetString("UseSubtitles", "true"));

        if (PlayerPrefs.HasKey("VRMenuButtonsAlwaysOn"))
            VRMenuButtonsAlwaysOnToggle.isOn = bool.Parse(PlayerPrefs.GetString("VRMenuButtonsAlwaysOn", "false"));
    }

    /// <summary>
    /// Returns Unknown when no language has been stored.
    /// </summary>
    SystemLanguage GetSettingsLanguage()
    {
        SystemLanguage lang = SystemLanguage.Unknown;

        if (PlayerPrefs.HasKey("Language"))
        {
            lang = (SystemLanguage)Enum.Parse(typeof(SystemLanguage), PlayerPrefs.GetString("Language"));
        }

        return lang;
    }

    public void SetSystemLanguageKey(SystemLanguage lang)
    {
        PlayerPrefs.SetString("Language", lang.ToString());
    }

    /// <summary>
    /// Priority runs: a supported override, then the stored language, then the device language if
    /// available, then DefaultLanguage. The result is never empty.
    /// </summary>
    public string GetLanguageAsString()
    {
        string language = string.Empty;

        //If there's an override, we can change the language throw the system language
        if (OverrideLanguage && Master.Instance.LanguageManager.IsSupportedLanguage(OverrideLanguageType))
        {
            language = OverrideLanguageType.ToString();
            Debug.LogWarning("Overriding Language to: " + language);
        }
        else
        {
            if (OverrideLanguage)
                Debug.LogError("Couldn't find the wanted override language so trying other ways");

            //Next option is the language settings, which are set the the last selected language ingame
            if (GetSettingsLanguage() != SystemLanguage.Unknown)
            {
                language = GetSettingsLanguage().ToString();
                Debug.Log("Getting language from settings key:\n" + language);
            }
            //Next option is default device language, if this is a language for witch we have language file we use that directly
            else if (Master.Instance.LanguageManager.IsSystemLanguageAvailable())
            {
                //Make sure we return the system language
                language = Application.systemLanguage.ToString();
                Debug.Log("Using system language: " + language);
            }

            //Check for default if nothing above worked
            if (string.IsNullOrEmpty(language))
            {
                //We didn't want to use system language so we need to get an other one
                language = DefaultLanguage.ToString();
                Debug.LogError("Couldn't use the settings to get a language so settings the default:\n" + language);
            }
        }

        return language;
    }

    /// <summary>
    /// Refreshes the connection state only when focus is gained and only while no AppInitialization
    /// instance exists.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
        // check internet connection
        if (focus && Manager<Settings>.Instance != null && Manager<AppInitialization>.Instance == null)
            Manager<Settings>.Instance.StartCoroutine(Settings.IsConnected(x =>
            {
                LastConnectionSuccessful = x;
            }));
    }

    #region Client Properties

    public string AccountGUID
    {
        get
        {
            return accountGUID;
        }
    }


    public string BaseURL
    {
        get
        {
            return baseURL;
        }
    }


    public string IconsBaseURL { get { return iconsBaseURL; } }

    public static bool ForceLocalData
    {
        get
        {
            return Manager<Settings>.Instance.forceLocalData;
        }
        set
        {
            Manager<Settings>.Instance.forceLocalData = value;
        }
    }

    /// <summary>
    /// NOTE, THIS CHECKS IF MEMORY IS AVAILABLE, ALWAYS USE TO CHECK IF 3D CAN BE BUILD
    /// </summary>
    public static bool HasEnoughMemoryAvailable
    {
        // Returns false while either memory size still reads 0, and on every platform except
        // Android, iPhone and the Windows editor. On iOS, 1024 gives 512 > 256, which is true;
        // exactly 512 gives 256, which is false.
        get
        {
            //Check if the memory checks have been made, that would give a false immediate outcome on every device if check quickly after boot.
            if (SystemInfo.systemMemorySize != 0 && SystemInfo.graphicsMemorySize != 0)
            {
                //256mb of physical ram
                if (Application.platform == RuntimePlatform.Android)
                {
                    return SystemInfo.systemMemorySize >= 256;
                }
                //Iphone 4s, 5, se and all the other above device have enough ram to use VR
                else if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    //SystemInfo.systemMemorySize doesn't work correctly on iOS so divide by two
                    return (SystemInfo.systemMemorySize / 2f) > 256;
                }
                //Assume that the Windows editor has enough memory to use the 3D
                else if (Application.platform == RuntimePlatform.WindowsEditor)
                {
                    return true;
                }
            }

            return false;
        }
    }

    public static bool SupportVRMode
    {
        get
        {
            // VR mode requires a non-tablet diagonal and a gyroscope, both set in
            // InitializeOnAwake.
            return (!IsTablet) && SupportsGyroscope;
        }
    }

    public int SystemMemoryAvailable
    {
        get
        {
            return SystemInfo.systemMemorySize;
        }
    }

    public string WebRequestURL
    {
        get
        {
            return webRequestURL;
        }
    }

    public bool EnforceAppDetailsURL
    {
        get
        {
            return enforceAppDetailsURL;
        }
    }

    public bool EnforceContactDetailsURL
    {
        get
        {
            return enforceContactDetailsURL;
        }
    }

    public bool EnforceHotspotsURL
    {
        get
        {
            return enforceHotspotsURL;
        }
    }

    public bool EnforceLanguagesURL
    {
        get
        {
            return enforceLanguagesURL;
        }
    }

    public bool EnforceVRImagesURL
    {
        get
        {
            return enforceVRImagesURL;
        }
    }

    public string OvrAppDetailsURL
    {
        get
        {
            return ovr_AppDetailsURL;
        }
    }

    public string OvrContactDetailsURL
    {
        get
        {
            return ovr_ContactDetailsURL;
        }
    }

    public string OvrHotspotsURL
    {
        get
        {
            return ovr_HotspotsURL;
        }
    }

    public string OvrLanguagesURL
    {
        get
        {
            return ovr_LanguagesURL;
        }
    }

    public string OvrVRImagesURL
    {
        get
        {
            return ovr_VRImagesURL;
        }
    }

    #endregion

    #region Set Properties

    public void SetWifiToggle(bool value)
    {
        WiFiOnly = value;
        PlayerPrefs.SetString("WifiOnly", WiFiOnly.ToString());
        PlayerPrefs.Save();
    }

    public void Set3DSoundToggle(bool value)
    {
        UseThreeDSound = value;
        PlayerPrefs.SetString("3DSound", UseThreeDSound.ToString());
        PlayerPrefs.Save();
    }

    public void SetVRSubtitlesToggle(bool value)
    {
        UseSubtitles = value;
        PlayerPrefs.SetString("UseSubtitles", UseSubtitles.ToString());
        PlayerPrefs.Save();
    }

    public void SetVRMenuButtonAlwaysOn(bool value)
    {
        VRMenuButtonsAlwaysOn = value;
        PlayerPrefs.SetString("VRMenuButtonsAlwaysOn", VRMenuButtonsAlwaysOn.ToString());
        PlayerPrefs.Save();
    }

    public int SetHeadtracker
    {
        set
        {
            // Only values defined in Headtracker are stored and applied; any other int just logs.
            if (Enum.IsDefined(typeof(CameraSwitcher.Headtracker), value))
            {
                CameraSwitcher.Headtracker ht = (CameraSwitcher.Headtracker)value;
                PlayerPrefs.SetString("Headtracker", ht.ToString());
                PlayerPrefs.Save();
                CameraSwitcher.CurrentHeadTracker = ht;
            }
            else
            {
                Debug.LogError("Int could not be converted to enum because it is not defined\nInt number given: " + value);
            }
        }
    }

    /// <summary>
    /// Set the base URL for the images only (and in the editor)
    /// </summary>
    /// <param name="baseURLImages"></param>
    public void SetBaseURLImagesEditor(string baseURLImages)
    {
        // These editor setters do nothing in player builds. SetIconsBaseURL has no such guard.
        if (!Application.isEditor)
            return;

        baseURL = baseURLImages;
    }

    public void SetBaseURLAppDataEditor(string baseURLAppdata)
    {
        if (!Application.isEditor)
            return;

        webRequestURL = baseURLAppdata;
    }

    public void SetAccountGUIDEditor(string newGUID)
    {
        if (!Application.isEditor)
            return;

        accountGUID = newGUID;

        Debug.Log("Setting guid in editor to " + newGUID);
    }

    public void SetBuildDateEditor(string dateTime)
    {
        if (!Application.isEditor)
            return;

        buildDate = dateTime;
    }

    public void SetIconsBaseURL(string url)
    {
        iconsBaseURL = url;
    }

    /// <summary>
    /// Bound to every quality toggle. The off events are ignored, so one change acts once. The
    /// index of the first toggle that is on becomes the suffix. All downloads are cancelled even
    /// when the same quality is picked again.
    /// </summary>
    public bool VideoQuality
    {
        set
        {
            // Only respond to the toggle being switched on
            if (!value)
                return;

            // Get new setting from UI
            videoQualitySuffix = (TargetVideoResolutionSuffix)videoQualityToggles.FindIndex(toggle => toggle.isOn);

            // Store setting
            PlayerPrefs.SetInt("VideoQuality", (int)videoQualitySuffix);
            PlayerPrefs.Save();

            // Cancel all downloads (so they start again with the new settings)
            // Not so elegant, but means less edge cases to handle...
            Downloader.CancelAll();
        }
    }

    public TargetVideoResolutionSuffix VideoQualitySuffix
    {
        get
        {
            return videoQualitySuffix;
        }
    }

    #endregion Set Properties

    public bool BootToFirstContent
    {
        get
        {
            return bootToFirstContent;
        }
    }

    public string BuildDate
    {
        get
        {
            return buildDate;
        }
    }
}
