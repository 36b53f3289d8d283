/*
 * Builds the whole scene graph in code from a PlayerOptions. Build sets the platform values
 * (paths, screen, device) first, then BuildScene creates every object asleep under the inactive
 * Master root, with the prefab templates under a separate inactive root. Scene objects are
 * registered by unique name, and later steps look earlier ones up through the indexer and Get, so
 * the build steps must run in the order BuildScene calls them; looking up a name that has not been
 * built yet throws. Serialized fields are filled through Inspector.Set and listeners through
 * PersistentCall components, while the buildingPrefab flag switches Register and Bind into prefab
 * mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TBE;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VROne;
using ZenvoDex.Analytics;

/// <summary>
/// Builds in code what the project's scene, prefabs, Resources folder and animator controllers held: every object
/// with its components, the serialized references the inspector set, the listeners it wired, the prefabs the code
/// instantiates and the two animator controllers (app start-up, VR button menu). Master is the root.
/// The platform (data folder, screen, device) is set from the options first.
/// </summary>
public class SceneBuilder
{
    #region Variables

    /// <summary>
    /// Name of the root that holds every prefab template. It is made with no parent and turned off,
    /// so nothing under it wakes with Master; only copies made from the templates wake.
    /// </summary>
    public const string PrefabsName = "Prefabs";

    /// <summary>
    /// Read by SetPlatform for the device values and by WireManagers for the URLs, account, splash
    /// choices and splash time.
    /// </summary>
    readonly PlayerOptions options;
    /// <summary>
    /// Scene objects by name, filled only by Register. A second object with the same name throws,
    /// and the indexer and Get read from here. Prefab parts never enter this dictionary, so their
    /// names may repeat.
    /// </summary>
    readonly Dictionary<string, GameObject> objects = new Dictionary<string, GameObject>();
    /// <summary>
    /// Parent of every template that Prefab makes, including the window prefabs that
    /// RegisterResources hands to Resources.
    /// </summary>
    GameObject prefabRoot;
    /// <summary>
    /// While true, Register skips the name registry and Bind leaves the new PersistentCall unwired,
    /// so its listener is added only when a copy of the template wakes. It is set only around
    /// BuildPrefabs and the window prefabs in RegisterResources.
    /// </summary>
    bool buildingPrefab;

    // Shared assets
    Sprite uiSprite;
    /// <summary>
    /// The circle sprite shared by the loading overlay, the four VR loading screens and the loading
    /// icon of every tile prefab.
    /// </summary>
    Sprite loadingSprite;
    Material eyeMaterial;

    #endregion

    #region Get Methods

    /// <summary>The scene's root, holding Master.</summary>
    public GameObject Root { get; private set; }

    /// <summary>The prefab templates (inactive), by name.</summary>
    public Dictionary<string, GameObject> Prefabs { get; } = new Dictionary<string, GameObject>();

    /// <summary>A scene object by its (unique) name.</summary>
    public GameObject this[string name]
    {
        // The Dictionary indexer throws KeyNotFoundException for a name that has not been
        // registered, which is what enforces the build order.
        get { return objects[name]; }
    }

    #endregion

    /// <summary>
    /// Private, so Build is the only way in: each call makes a fresh builder with empty
    /// dictionaries.
    /// </summary>
    SceneBuilder(PlayerOptions options)
    {
        this.options = options;
    }

    /// <summary>
    /// Sets the platform from the options and builds the scene. The scene wakes up (Awake, OnEnable) at the end;
    /// Start and the rest follow in the frames the host runs.
    /// </summary>
    public static void Build(PlayerOptions options)
    {
        SceneBuilder builder = new SceneBuilder(options);
        // The platform has to come first: Canvas and BuildMainUI read Screen.width, Screen.height
        // and Screen.dpi to size the canvases, and SetPlatform is what assigns them.
        builder.SetPlatform();
        builder.BuildScene();
    }

    #region Platform

    void SetPlatform()
    {
        // Created before any path inside it is assigned. CreateDirectory does nothing when the
        // folder already exists, so repeated runs reuse the same data.
        Directory.CreateDirectory(options.DataFolder);
        Application.persistentDataPath = options.DataFolder;
        // The cache path nests under DataFolder/Unity, next to the preferences file set below.
        Application.temporaryCachePath = Path.Combine(options.DataFolder, "Unity", "cache");
        // Streaming assets are read from the running program's base directory, not from the data
        // folder, so packaged files travel with the program.
        Application.streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        Application.platform = RuntimePlatform.Android;
        Application.isEditor = false;
        Application.productName = options.ProductName;
        Application.systemLanguage = options.Language;
        // MobileData picks the carrier network value; otherwise the local area network value is
        // reported.
        Application.internetReachability = options.MobileData ? NetworkReachability.ReachableViaCarrierDataNetwork : NetworkReachability.ReachableViaLocalAreaNetwork;

        // The preferences are kept in the data folder, in the folder that a cache purge leaves alone
        Directory.CreateDirectory(Path.Combine(options.DataFolder, "Unity"));
        // The preferences file lives in DataFolder/Unity, the folder created just above, so the
        // folder exists before anything writes the file.
        PlayerPrefs.FilePath = Path.Combine(options.DataFolder, "Unity", "PlayerPrefs.txt");

        // A 4.6 inch phone or a 9.7 inch tablet, held upright
        Screen.width = options.Tablet ? 1536 : 1080;
        // Phone: 1080 by 1920 pixels at 480 dpi. Tablet: 1536 by 2048 pixels at 264 dpi.
        Screen.height = options.Tablet ? 2048 : 1920;
        // Canvas and BuildMainUI divide the pixel size by dpi/160. The phone gives 480/160 = 3, so
        // 360 by 640 units; the tablet gives 1.65, so about 931 by 1241 units.
        Screen.dpi = options.Tablet ? 264f : 480f;
        Screen.orientation = ScreenOrientation.Portrait;
        Input.deviceOrientation = DeviceOrientation.Unknown;

        // The options default to a gyroscope; turning it off lets a run check the code paths taken
        // on devices without one.
        SystemInfo.supportsGyroscope = options.Gyroscope;
        // Fixed memory sizes, in the megabytes that SystemInfo reports, whatever the options say.
        SystemInfo.systemMemorySize = 3072;
        SystemInfo.graphicsMemorySize = 1024;
    }

    #endregion

    #region Scene

    void BuildScene()
    {
        // Made before any object exists, because Img, Btn, TileBase and the prefabs use uiSprite
        // whenever no sprite is given.
        uiSprite = MakeSprite("UISprite");
        loadingSprite = MakeSprite("LoadingCircle");
        eyeMaterial = new Material(Shader.Find("Unlit/Texture")) { name = "PanoramaEye" };

        // Everything is built asleep under inactive roots, as a scene file is read before anything wakes up
        Root = new GameObject("Master");
        // Turned off before anything is added under it, so no component below wakes until the
        // single activation at the end of BuildScene.
        Root.SetActive(false);
        // Registered by hand, because Master is made with new GameObject and not with Go, which
        // registers for itself.
        Register(Root);
        prefabRoot = new GameObject(PrefabsName);
        // Stays off for the whole run: templates under it never wake, and Bind does not wire their
        // calls.
        prefabRoot.SetActive(false);

        // Runs before the UI is built. BuildMainUI loads Backgrounds/Background from Resources,
        // and the window prefabs made here need prefabRoot, which exists only from the lines
        // above.
        RegisterResources();

        // Master sits on the root object itself; BuildDataManagers later sets its serialized
        // manager references.
        Master master = Add<Master>(Root);
        // The cameras come before the panorama, whose button menu copies the rotation of
        // PanoRendererDuo, and before WireManagers, which reads both the camera objects and their
        // parents by name.
        GameObject cameras = BuildCameras();
        GameObject managers = Go("Managers", Root);
        // The EventSystem object needs no references and no wiring, so it can be made at any point
        // before the scene wakes.
        BuildEventSystem();

        // Canvases
        GameObject splashCanvas = Canvas("SplashCanvas");
        // The loading canvas starts asleep; LoadingScreen is given this object as its
        // loadingCanvas.
        GameObject loadingCanvas = Canvas("LoadingCanvas", active: false);
        GameObject mainCanvas = Canvas("MainUICanvas");
        GameObject tutorialCanvas = Canvas("TutorialCanvas");
        GameObject windowCanvas = Canvas("WindowCanvas");
        // Tagged so it can be found by tag; BuildWindows puts the WindowManager on it.
        windowCanvas.tag = "WindowCanvas";
        FPS fps = Add<FPS>(Ui("FPSCounter", Canvas("DebugCanvas")));
        // FPS gets its own object and a label under it, both made here because no later step wires
        // them.
        fps.FPSCounter = fps.gameObject;
        fps.FPSLabel = Label("FPSLabel", fps.gameObject, string.Empty);
        // ShowDebugElement sits on the same object as the counter.
        Add<ShowDebugElement>(fps.gameObject);

        // Each manager object is named after its type. The builders after it fetch managers by
        // that name, for example Get<PanoramaManager>("PanoramaManager") in BuildPanorama, so this
        // step must come before them.
        BuildManagers(managers);
        BuildPanorama();
        // Also resizes MainUICanvas. BuildWindows then copies that size to WindowCanvas, so
        // BuildWindows must stay after this call.
        BuildMainUI(mainCanvas);
        BuildTutorial(tutorialCanvas);
        BuildSplash(splashCanvas);
        BuildLoading(loadingCanvas);
        BuildWindows(windowCanvas);
        // Must run before WireManagers, which hands ObjectBrowserRig, its cameras and the row
        // buttons to ObjectBrowser and adds the ObjectBrowserDuo camera set.
        BuildObjectBrowser();
        BuildVRLoadingScreens();
        // Needs the contact labels and links, the tile lists and the Refresh button that
        // BuildMainUI made, so it comes after it.
        BuildDataManagers(master);
        // Comes after BuildDataManagers, which creates the TileLoader the tile prefabs are set on.
        // It comes before WireManagers, which gives Prefabs["Hotspot"] and Prefabs["BrowserTile"]
        // to their managers.
        BuildPrefabs();

        // The last build step: every name it reads must exist by now, and only waking the scene
        // follows.
        WireManagers(cameras);

        // Wake up
        Root.SetActive(true);

        // The single screen cameras wake up with the scene, looking ahead, and wait off until the camera switcher chooses one
        this["PanoRendererSingleGyro"].SetActive(false);
        // Turned off like the gyro camera above. Both had their Awake and OnEnable when Master was
        // activated.
        this["PanoRendererSingleSimple"].SetActive(false);
    }

    #endregion

    #region Cameras

    /// <summary>
    /// Builds the camera rig under the Cameras object. It holds a duo parent whose two cameras
    /// split the screen, a head-tracked single camera, a touch-turned single camera, the UI camera
    /// and the gaze pointer canvases. The holder list on CameraContainer ties each set name to its
    /// parent and cameras. The object is returned so WireManagers can read CameraContainer and
    /// CameraSwitcher from it.
    /// </summary>
    GameObject BuildCameras()
    {
        GameObject cameras = Go("Cameras", Root);
        Add<VROneSDK>(cameras);
        CameraContainer container = Add<CameraContainer>(cameras);
        CameraSwitcher switcher = Add<CameraSwitcher>(cameras);
        // Container and switcher sit on the same object; the container gets a direct reference to
        // the switcher.
        container.cameraSwitcher = switcher;

        // Cardboard: one camera per eye; single screen: one camera, turned by the gyroscope or by touch
        GameObject duo = Go("DuoCameras", cameras);
        GameObject duoParent = Go("PanoRendererDuo", duo);
        Add<VROneSDKHead>(duoParent);
        Add<VrHeadTracking>(duoParent);
        Camera left = Cam("LeftEyeCamera", duoParent);
        Camera right = Cam("RightEyeCamera", duoParent);
        // Viewport rects are fractions of the screen. The right eye covers x from 0.5 to 1 and the
        // left eye x from 0 to 0.5, both at full height, so on the 1080 pixel wide phone each eye
        // gets 540 pixels.
        right.rect = new Rect(0.5f, 0f, 0.5f, 1f);
        left.rect = new Rect(0f, 0f, 0.5f, 1f);
        // Both duo rigs, this one and the object browser's, get the same scaling presets through
        // this helper.
        CardboardScaler(duoParent, left, right);

        GameObject single = Go("SingleCameras", cameras);
        GameObject gyroParent = Go("PanoRendererSingleGyro", single);
        Add<VROneSDKHead>(gyroParent);
        Add<VrHeadTracking>(gyroParent);
        Camera gyroCamera = Cam("SingleGyroCamera", gyroParent);
        SimpleCamera gyroSimple = Add<SimpleCamera>(gyroCamera.gameObject);
        // The gyro camera's SimpleCamera is given the head-tracked parent as RotationAdditive.
        // Both single cameras use the same -85 to 85 orbitAngleLimit.
        gyroSimple.RotationAdditive = gyroParent.transform;
        gyroSimple.orbitAngleLimit = new Vector2(-85f, 85f);

        GameObject simpleParent = Go("PanoRendererSingleSimple", single);
        // Unlike the duo and gyro parents, this parent gets no VROneSDKHead or VrHeadTracking;
        // only the SimpleCamera below turns it.
        Camera simpleCamera = Cam("SingleSimpleCamera", simpleParent);
        SimpleCamera simple = Add<SimpleCamera>(simpleCamera.gameObject);
        simple.orbitAngleLimit = new Vector2(-85f, 85f);

        Camera uiCamera = Cam("UICamera", cameras);
        // The UI camera is the one tagged MainCamera. SplashManager and InputTrackerManager are
        // also given this camera.
        uiCamera.gameObject.tag = "MainCamera";

        // The order of the holders fixes their indexes: duo 0, gyro 1, simple 2. The assignment to
        // index 2 below relies on this order, and WireManagers appends the object browser set as
        // index 3. Reordering the list changes which holder gets the camera's transform.
        Inspector.Set(container, "camHolderList", new List<CameraHolder>
        {
            Holder(CameraContainer.VRRendererCameraSet, CameraHolder.CameraSetup.Duo, duoParent, left, right, null),
            Holder(CameraContainer.SingleGyroCameraSet, CameraHolder.CameraSetup.Single, gyroParent, null, null, gyroCamera),
            Holder(CameraContainer.SingleSimpleCameraSet, CameraHolder.CameraSetup.Single, simpleParent, null, null, simpleCamera),
        });
        // Touch turns the simple camera itself, not its parent
        container.CamHolderList[2].RotatingObject = simpleCamera.transform;

        // The gaze pointer (shown on the canvas of each eye) and the head's view checks
        GameObject pointer = Go("CameraPointer", cameras);
        CameraPointer cameraPointer = Add<CameraPointer>(pointer);
        // The three pointer canvases start asleep, and the pointer object is its own
        // pointerParent.
        Inspector.Set(cameraPointer,
            ("pointerParent", pointer),
            ("leftEyePointer", Add<Canvas>(Ui("LeftEyePointer", pointer, active: false))),
            ("rightEyePointer", Add<Canvas>(Ui("RightEyePointer", pointer, active: false))),
            ("centerPointer", Add<Canvas>(Ui("CenterPointer", pointer, active: false))));

        return cameras;
    }

    /// <summary>
    /// Every camera the builder makes has a 60 degree field of view; the duo rects are set by the
    /// callers afterwards.
    /// </summary>
    Camera Cam(string name, GameObject parent)
    {
        GameObject go = Go(name, parent);
        Camera camera = Add<Camera>(go);
        camera.fieldOfView = 60f;
        return camera;
    }

    /// <summary>
    /// RotatingObject defaults to the parent's transform, so the head-tracked parent turns the
    /// whole set. The caller replaces it for the simple camera.
    /// </summary>
    static CameraHolder Holder(string name, CameraHolder.CameraSetup setup, GameObject parent, Camera left, Camera right, Camera center)
    {
        return new CameraHolder
        {
            SetupName = name,
            Setup = setup,
            CameraParent = parent,
            LeftCamera = left,
            RightCamera = right,
            CenterCamera = center,
            RotatingObject = parent.transform
        };
    }

    /// <summary>
    /// Gives the rig a CardboardScaler with four presets, each pairing a scaling mode with IPD and
    /// lens Y values; for example, CardboardV2 uses IPDAndLensPos with 6.4 and 3.9. In expressions,
    /// the bare name CardboardScaler would resolve to this method, so global:: is needed to reach
    /// the component's nested types.
    /// </summary>
    void CardboardScaler(GameObject parent, Camera left, Camera right)
    {
        CardboardScaler scaler = Add<CardboardScaler>(parent);
        Inspector.Set(scaler, ("Left", left), ("Right", right), ("ScaleParameters", new List<CardboardScaler.ParaHolder>
        {
            Paras(global::CardboardScaler.CBScalingPreset.Cardboard, global::CardboardScaler.ScaleParas.ScaleMode.IPDAndLensPos, 6.4f, 3.5f),
            Paras(global::CardboardScaler.CBScalingPreset.CardboardV2, global::CardboardScaler.ScaleParas.ScaleMode.IPDAndLensPos, 6.4f, 3.9f),
            Paras(global::CardboardScaler.CBScalingPreset.FullSize, global::CardboardScaler.ScaleParas.ScaleMode.FullScreen, 0f, 0f),
            Paras(global::CardboardScaler.CBScalingPreset.VROne, global::CardboardScaler.ScaleParas.ScaleMode.IPDOnly, 6.2f, 0f),
        }));
    }

    /// <summary>
    /// Wraps one preset: ParaHolder holds the preset together with its ScaleParas of mode, IPD and
    /// lensYPos.
    /// </summary>
    static CardboardScaler.ParaHolder Paras(CardboardScaler.CBScalingPreset preset, CardboardScaler.ScaleParas.ScaleMode mode, float ipd, float lens)
    {
        return new CardboardScaler.ParaHolder
        {
            Preset = preset,
            Paras = new CardboardScaler.ScaleParas { Mode = mode, IPD = ipd, lensYPos = lens }
        };
    }

    void BuildEventSystem()
    {
        GameObject eventSystem = Go("EventSystem", Root);
        Add<EventSystem>(eventSystem);
        // DragThresholdScaler sits on the same object as the EventSystem.
        Add<DragThresholdScaler>(eventSystem);
    }

    #endregion

    #region Managers

    /// <summary>
    /// Adds one object per manager type, named type.Name, under Managers. The non-generic Add is
    /// used because the type comes from the array at run time. Search also gets an Animation and
    /// VideoManager a TBSpatDecoder, which WireManagers passes on to them.
    /// </summary>
    void BuildManagers(GameObject managers)
    {
        foreach (Type type in new[]
        {
            typeof(Settings), typeof(Cache), typeof(ColorManager), typeof(UIScaler), typeof(MainUI), typeof(MenuStates),
            typeof(NavDrawer), typeof(Search), typeof(TutorialManager), typeof(LoadingScreen), typeof(LogoManager),
            typeof(SplashManager), typeof(PanoramaManager), typeof(HotspotManager), typeof(SphereBackgroundManager),
            typeof(UVChanger), typeof(VideoManager), typeof(SubtitleManager), typeof(SoundEngine), typeof(AnalyticsManager),
            typeof(ObjectBrowser), typeof(WindowGenerator), typeof(PushNotificationManager), typeof(InputTrackerManager),
            typeof(VRLoadingScreenManager), typeof(AppInitialization)
        })
        {
            GameObject go = Go(type.Name, managers);
            // Add fills the new manager's serialized fields with Unity's defaults, so its empty
            // lists and strings are not null before WireManagers sets them.
            Add(go, type);
        }

        Add<Animation>(this["Search"]);
        Add<TBSpatDecoder>(this["VideoManager"]);
    }

    /// <summary>The serialized references of the managers, once every object exists.</summary>
    void WireManagers(GameObject cameras)
    {
        // Both are read from the object that BuildCameras returned, not by name.
        CameraContainer container = cameras.GetComponent<CameraContainer>();
        CameraSwitcher switcher = cameras.GetComponent<CameraSwitcher>();

        // Settings
        Settings settings = Get<Settings>("Settings");
        settings.DefaultLanguage = SystemLanguage.English;
        // The two splash choices go through public fields. The properties in the Set below are
        // private serialized fields.
        settings.UseZenvoDexMovieSplash = options.ZenvoDexSplash;
        settings.UsePrepackagedClientMovieSplash = options.PackagedVideoSplash;
        // iconsBaseURL is derived by plain concatenation. A BaseURL ending in a slash gives
        // BaseURL followed by Icons/VRApp/; without that slash, the two parts run together.
        Inspector.Set(settings,
            ("baseURL", options.BaseURL),
            ("iconsBaseURL", options.BaseURL + "Icons/VRApp/"),
            ("webRequestURL", options.WebRequestURL),
            ("accountGUID", options.AccountGUID),
            ("bootToFirstContent", options.BootToFirstContent),
            ("headtracking", Get<RadioGroup>("Headtracking")),
            ("videoQualityToggleGroup", Get<ToggleGroup>("VideoQuality")),
            ("wiFiToggle", Get<Toggle>("WifiOnlyToggle")),
            ("ThreeDimensionalSound", Get<Toggle>("ThreeDSoundToggle")),
            ("VRVideoSubtitleToggle", Get<Toggle>("SubtitlesToggle")),
            ("VRMenuButtonsAlwaysOnToggle", Get<Toggle>("VRMenuAlwaysOnToggle")));

        // Colors (the ZenvoDex defaults)
        ColorManager colors = Get<ColorManager>("ColorManager");
        // The Set below copies the default color properties into the serialized color fields;
        // those are read after this call.
        colors.DefaultZenvoDexColors();
        Inspector.Set(colors, ("menuWindowColor", colors.DefaultMenuWindowColor), ("textColor", colors.DefaultTextColor), ("backgroundColor", colors.DefaultBackgroundColor));

        // Only the main, window and tutorial canvases are scaled. The splash, loading and debug
        // canvases keep the size that Canvas gave them.
        Inspector.Set(Get<UIScaler>("UIScaler"),
            ("mainUICanvas", this["MainUICanvas"].GetComponent<RectTransform>()),
            ("canvasScalerList", new List<CanvasScaler> { Get<CanvasScaler>("MainUICanvas"), Get<CanvasScaler>("WindowCanvas"), Get<CanvasScaler>("TutorialCanvas") }));

        MainUI mainUI = Get<MainUI>("MainUI");
        mainUI.PanoramaRenderersParent = this["PanoramaRenderers"];
        Inspector.Set(mainUI,
            ("mainUICanvasTransform", this["MainUICanvas"].GetComponent<RectTransform>()),
            ("objectWindowText", Get<Text>("ObjectWindowTitle")),
            ("sideList", new List<RectTransform> { Rect("VRImageWindow"), Rect("ContactWindow"), Rect("SettingsWindow") }));

        // The states are looked up from the four window names, in the order listed; ObjectWindow
        // is both the first entry and the current state.
        Inspector.Set(Get<MenuStates>("MenuStates"),
            ("currentState", Get<MenuState>("ObjectWindow")),
            ("States", new[] { "ObjectWindow", "VRImageWindow", "ContactWindow", "SettingsWindow" }.Select(Get<MenuState>).ToList()));

        // The drawer slides along a linear curve from (0,0) to (1,1) and has both a time and a
        // speed.
        Inspector.Set(Get<NavDrawer>("NavDrawer"),
            ("mainWindowTransform", Rect("ObjectWindow")),
            ("navDrawerTransform", Rect("NavDrawerPanel")),
            ("deactivationArea", Rect("NavDrawerDeactivationArea")),
            ("animCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f)),
            ("animationTime", 1f),
            ("animationSpeed", 4f));

        // The objects hidden and shown when search opens are all made by BuildMainUI's app bar
        // section, which must therefore come first.
        Inspector.Set(Get<Search>("Search"),
            ("anim", Get<Animation>("Search")),
            ("inputSearchBar", Get<InputField>("SearchInput")),
            ("inputCancelQueryButton", this["CancelQueryButton"]),
            ("inputSearchIcon", this["SearchIcon"]),
            ("toBeDisabled", new List<GameObject> { this["ObjectWindowTitle"], this["SearchButton"], this["MenuButton"], this["AppBarLogo"] }),
            ("toBeEnabled", new List<GameObject> { this["SearchBar"], this["CloseSearchButton"] }));

        // Three slides, matching the 1 to 3 loop in BuildTutorial. For i = 2 the names read
        // TutorialSlide2, TutorialDot2On and TutorialDot2Off. Changing one count without the other
        // throws at the indexer.
        Inspector.Set(Get<TutorialManager>("TutorialManager"),
            ("tutorialParent", this["TutorialOverlay"]),
            ("Slides", Enumerable.Range(1, 3).Select(i => new TutorialManager.Slide
            {
                SlideImage = Rect("TutorialSlide" + i),
                Active_Toggle = this["TutorialDot" + i + "On"],
                InActive_Toggle = this["TutorialDot" + i + "Off"]
            }).ToList()));

        Inspector.Set(Get<LoadingScreen>("LoadingScreen"), ("loadingCanvas", this["LoadingCanvas"]), ("blackCircleLoadingScreen", this["BlackCircleLoading"]));

        LogoManager logos = Get<LogoManager>("LogoManager");
        // The default logo goes into a private field; the two holders it fills are the app bar and
        // drawer images.
        Inspector.Set(logos, "defaultLogo", MakeSprite("ZenvoDexLogo"));
        logos.LogoHolders = new List<Image> { Get<Image>("AppBarLogo"), Get<Image>("NavDrawerLogo") };

        // One packaged splash image of 1080 by 1920, shown for options.SplashTime seconds (2 by
        // default). SplashVideo holds both the RawImage and the MediaPlayerCtrl made in
        // BuildSplash.
        Inspector.Set(Get<SplashManager>("SplashManager"),
            ("splashImages", new List<SplashImage> { new SplashImage { SplashSprite = MakeSprite("PackagedSplash", 1080, 1920), TimeToShow = options.SplashTime } }),
            ("defaultCamera", Get<Camera>("UICamera")),
            ("splashCanvas", this["SplashCanvas"]),
            ("imageSplashHolder", Get<Image>("SplashImage")),
            ("videoSplashHolder", Get<RawImage>("SplashVideo")),
            ("videoSplashCtrl", Get<MediaPlayerCtrl>("SplashVideo")));

        PanoramaManager panorama = Get<PanoramaManager>("PanoramaManager");
        panorama.SphereParent = this["SphereParent"];
        // The tablet and phone switches are separate PanoramaSwitch objects: the overlay copies
        // for tablets and the in-sphere copies for gaze.
        Inspector.Set(panorama,
            ("leftEye", Get<MeshRenderer>("LeftEyeSphere")),
            ("rightEye", Get<MeshRenderer>("RightEyeSphere")),
            ("panoramaUI", this["PanoramaUI"]),
            ("overlayUIGroup", Get<CanvasGroup>("PanoramaOverlayCanvas")),
            ("nextPanorama", Get<PanoramaSwitch>("NextPanorama")),
            ("previousPanorama", Get<PanoramaSwitch>("PreviousPanorama")),
            ("home", this["Home"]),
            ("nextPanoramaTablet", Get<PanoramaSwitch>("NextPanoramaTablet")),
            ("previousPanoramaTablet", Get<PanoramaSwitch>("PreviousPanoramaTablet")),
            ("homeTablet", this["HomeTablet"]),
            ("videoMaterial", new Material(Shader.Find("Unlit/Texture")) { name = "VideoMaterial" }),
            ("placeholderTexture", MakeTexture("PanoramaPlaceholder", 64, 32)));

        // Needs Prefabs["Hotspot"], which only exists once BuildPrefabs has run; hotspots are
        // placed under HotspotParent inside the sphere.
        Inspector.Set(Get<HotspotManager>("HotspotManager"),
            ("hotspotPrefab", Prefabs["Hotspot"]),
            ("targetLayerMask", "Hotspots"),
            ("parentGameObject", this["HotspotParent"]));

        // The sky sphere and both eye spheres go through public fields.
        SphereBackgroundManager sphere = Get<SphereBackgroundManager>("SphereBackgroundManager");
        sphere.ObjectBrowserSkySphere = Get<MeshRenderer>("ObjectBrowserSkySphere");
        sphere.PanoRendererLeftEye = Get<MeshRenderer>("LeftEyeSphere");
        sphere.PanoRendererRightEye = Get<MeshRenderer>("RightEyeSphere");

        UVChanger uv = Get<UVChanger>("UVChanger");
        uv.LeftEye = Get<MeshRenderer>("LeftEyeSphere");
        uv.RightEye = Get<MeshRenderer>("RightEyeSphere");
        // The mesh filters of both eye spheres, left first, matching the renderer order above.
        uv.TargetUVs = new[] { Get<MeshFilter>("LeftEyeSphere"), Get<MeshFilter>("RightEyeSphere") };

        VideoManager video = Get<VideoManager>("VideoManager");
        // The decoder is the TBSpatDecoder that BuildManagers put on this same object.
        video.decoder = Get<TBSpatDecoder>("VideoManager");
        Inspector.Set(video,
            ("VideoMediaUI", Get<VideoMediaUI>("VideoMediaUI")),
            ("targetRenderer", new[] { Get<MeshRenderer>("LeftEyeSphere"), Get<MeshRenderer>("RightEyeSphere") }));

        SubtitleManager subtitles = Get<SubtitleManager>("SubtitleManager");
        subtitles.SubtitleParent = this["Subtitles"];
        // The three canvases come from the loop in BuildPanorama, named Subtitle plus the side
        // plus Canvas.
        Inspector.Set(subtitles,
            ("subtitleCenterCanvas", Get<Canvas>("SubtitleCenterCanvas")),
            ("subtitleLeftEyeCanvas", Get<Canvas>("SubtitleLeftEyeCanvas")),
            ("subtitleRightEyeCanvas", Get<Canvas>("SubtitleRightEyeCanvas")));

        Inspector.Set(Get<SoundEngine>("SoundEngine"), "audioPlayer", Get<AudioSource>("SoundEngine"));

        // The row buttons and texts come from BuildObjectBrowser's loop (NextRowButton,
        // PreviousRowText and so on), and the tile prefab comes from BuildPrefabs.
        Inspector.Set(Get<ObjectBrowser>("ObjectBrowser"),
            ("objectBrowserParent", this["ObjectBrowserRig"]),
            ("objectBrowserCanvas", this["ObjectBrowserCanvas"]),
            ("duoCamera", this["ObjectBrowserDuo"]),
            ("leftCamera", Get<Camera>("ObjectBrowserLeftCamera")),
            ("rightCamera", Get<Camera>("ObjectBrowserRightCamera")),
            ("browserTilePrefab", Prefabs["BrowserTile"]),
            ("nextRowButton", this["NextRowButton"]),
            ("nextRowText", Get<Text>("NextRowText")),
            ("previousRowButton", this["PreviousRowButton"]),
            ("previousRowText", Get<Text>("PreviousRowText")));

        PushNotificationManager push = Get<PushNotificationManager>("PushNotificationManager");
        // Push notifications are switched on with fixed identifiers, whatever the options say.
        push.UsePushNotifications = true;
        push.AppID = "zenvodex-vr-viewer";
        push.SenderID = "vr-viewer-sender";

        InputTrackerManager inputTracker = Get<InputTrackerManager>("InputTrackerManager");
        // The tracker uses the UI camera, the one tagged MainCamera.
        inputTracker.CameraForTracker = Get<Camera>("UICamera");

        VRLoadingScreenManager vrLoading = Get<VRLoadingScreenManager>("VRLoadingScreenManager");
        // The four screens come from BuildVRLoadingScreens, named after their side plus
        // LoadingScreen.
        vrLoading.LeftEyeLoadingScreen = Get<VRLoadingScreen>("LeftEyeLoadingScreen");
        vrLoading.RightEyeLoadingScreen = Get<VRLoadingScreen>("RightEyeLoadingScreen");
        vrLoading.CenterLoadingScreen = Get<VRLoadingScreen>("CenterLoadingScreen");
        vrLoading.MainUILoadingScreen = Get<VRLoadingScreen>("MainUILoadingScreen");

        AppInitialization appInit = Get<AppInitialization>("AppInitialization");
        // A new start-up state machine is built here and given to the Animator on the
        // AppInitialization object.
        appInit.GetComponent<Animator>().runtimeAnimatorController = AppInitializationController();

        // Cameras and their switcher
        ObjectBrowser browser = Get<ObjectBrowser>("ObjectBrowser");
        // Appended as index 3 after the three sets from BuildCameras. It uses the object browser's
        // left and right cameras set above, so this step must follow that Set.
        container.CamHolderList.Add(Holder(CameraContainer.ObjectBrowserCameraSet, CameraHolder.CameraSetup.Duo, this["ObjectBrowserDuo"],
            browser.LeftCamera, browser.RightCamera, null));
        // The switcher is given both camera parents and all three buttons. BuildPanorama wired the
        // same buttons to call ToggleCardboardMode and ToggleGyro.
        Inspector.Set(switcher,
            ("simpleCam", this["PanoRendererSingleSimple"]),
            ("gyroCam", this["PanoRendererSingleGyro"]),
            ("toggleGyroButton", this["ToggleGyroButton"]),
            ("duoCameraObject", this["DuoCameras"]),
            ("singleCameraObject", this["SingleCameras"]),
            ("cardboardToggleOn", this["CardboardToggleOn"]),
            ("cardboardToggleOff", this["CardboardToggleOff"]),
            ("cardboardTapButton", this["CardboardTapButton"]));

        VRButtonMenu buttonMenu = Get<VRButtonMenu>("VRButtonMenu");
        // One ViewCheck per camera that looks for gaze targets: the duo's left eye only, both
        // single cameras, and the object browser's left eye. Each check gets the VR button menu.
        foreach (string camera in new[] { "LeftEyeCamera", "SingleGyroCamera", "SingleSimpleCamera", "ObjectBrowserLeftCamera" })
        {
            ViewCheck check = Add<ViewCheck>(this[camera]);
            Inspector.Set(check, ("rayCheckHoverableObject", true), ("vrButtonMenu", buttonMenu));
        }
    }

    #endregion

    #region Panorama (the sphere and the VR interface)

    /// <summary>
    /// Builds the eye spheres and the panorama interface, both asleep until the managers turn them
    /// on. This covers the screen overlay with its buttons and video controls, the in-sphere
    /// switches, the two VR button menus and the subtitle canvases. It reads managers and camera
    /// parents by name, so BuildManagers and BuildCameras must have run first.
    /// </summary>
    void BuildPanorama()
    {
        // The sphere of each eye, turned to the content's focus
        GameObject renderers = Go("PanoramaRenderers", Root, active: false);
        // The eye spheres and the hotspot parent all sit under SphereParent, which PanoramaManager
        // receives in WireManagers.
        GameObject sphereParent = Go("SphereParent", renderers);
        Sphere("LeftEyeSphere", sphereParent);
        Sphere("RightEyeSphere", sphereParent);
        Go("HotspotParent", sphereParent);

        GameObject panoramaUI = Go("PanoramaUI", Root, active: false);
        // The button menu manager sits on the PanoramaUI root; it gets both menus at the end of
        // this method.
        VRButtonMenuManager menuManager = Add<VRButtonMenuManager>(panoramaUI);

        // Screen overlay: back, Cardboard and gyro toggles, the tablet's switches, the video controls
        GameObject overlay = Ui("PanoramaOverlayCanvas", panoramaUI);
        Add<Canvas>(overlay);
        Add<CanvasGroup>(overlay);
        PanoramaManager panorama = Get<PanoramaManager>("PanoramaManager");
        CameraSwitcher switcher = Get<CameraSwitcher>("Cameras");
        SubtitleManager subtitles = Get<SubtitleManager>("SubtitleManager");
        // Each Btn call pair becomes a PersistentCall, wired at once because this is not a prefab.
        Btn("BackToMenuButton", overlay, "Back", (panorama, nameof(PanoramaManager.ReturnToMenu)));
        // Two calls on one button make two PersistentCall components. Each wires its own listener
        // when Bind runs it, so a click toggles the mode first and then updates the subtitle
        // camera set.
        Btn("CardboardToggleOn", overlay, "Cardboard on", (switcher, nameof(CameraSwitcher.ToggleCardboardMode)), (subtitles, nameof(SubtitleManager.UpdateCameraSet)));
        Btn("CardboardToggleOff", overlay, "Cardboard off", (switcher, nameof(CameraSwitcher.ToggleCardboardMode)), (subtitles, nameof(SubtitleManager.UpdateCameraSet)));
        Btn("ToggleGyroButton", overlay, "Gyro", (switcher, nameof(CameraSwitcher.ToggleGyro)));
        // A null label gives a bare tap area. Its call is bound separately, because the
        // CardboardTap component is added after the button.
        GameObject tap = Btn("CardboardTapButton", overlay, null).gameObject;
        CardboardTap cardboardTap = Add<CardboardTap>(tap);
        Inspector.Set(cardboardTap, "leftEyeCamera", Get<Camera>("LeftEyeCamera"));
        Bind(tap, cardboardTap, nameof(CardboardTap.TapButtonVRView));
        GameObject tablet = Ui("TabletControls", overlay);
        // The tablet controls hide on phones; the Cardboard settings in BuildMainUI hide on
        // tablets.
        Add<HideUIElement>(tablet).HideType = HideUIElement.HideWhenTypeEnum.phone;
        // The tablet switches sit at the zero position, so Switch leaves their rotation alone.
        Switch("PreviousPanoramaTablet", tablet, PanoramaSwitch.SwitchType.Previous, Vector3.zero);
        Switch("HomeTablet", tablet, PanoramaSwitch.SwitchType.Home, Vector3.zero);
        Switch("NextPanoramaTablet", tablet, PanoramaSwitch.SwitchType.Next, Vector3.zero);

        GameObject mediaUI = Ui("VideoMediaUI", overlay);
        VideoMediaUI videoMediaUI = Add<VideoMediaUI>(mediaUI);
        GameObject controls = Ui("VideoControls", mediaUI);
        Add<CanvasGroup>(controls);
        VideoManager videoManager = Get<VideoManager>("VideoManager");
        // The play and pause icons are children of the button; VideoMediaUI receives both to show
        // the current state.
        GameObject playPause = Btn("PlayPauseButton", controls, null, (videoManager, nameof(VideoManager.PlayPause))).gameObject;
        GameObject playIcon = Img("PlayIcon", playPause, MakeSprite("PlayIcon")).gameObject;
        GameObject pauseIcon = Img("PauseIcon", playPause, MakeSprite("PauseIcon")).gameObject;
        Btn("MuteButton", controls, "Mute", (videoManager, nameof(VideoManager.Mute)));
        Image progress = Img("VideoProgress", controls);
        progress.type = Image.Type.Filled;
        progress.rectTransform.sizeDelta = new Vector2(600f, 24f);
        // A pointer-event call skips the UI events in Awake; RaisePointerEvent runs it when its
        // name matches. The two Adds leave two PersistentCall components on the bar, one for
        // PointerDown and one for PointerUp.
        PersistentCall.Add(progress.gameObject, videoManager, nameof(VideoManager.Event_PointerDown), pointerEvent: "PointerDown");
        PersistentCall.Add(progress.gameObject, videoManager, nameof(VideoManager.Event_PointerUp), pointerEvent: "PointerUp");
        GameObject autoProceed = Img("AutoProceedIcon", controls, MakeSprite("AutoProceedIcon")).gameObject;
        Inspector.Set(videoMediaUI,
            ("controlsCanvasGroup", controls.GetComponent<CanvasGroup>()),
            ("progressSlider", progress),
            ("playIcon", playIcon),
            ("pauseIcon", pauseIcon),
            ("autoProceedIcon", autoProceed));

        // In the sphere: previous, home and next below the horizon, looked at to activate
        GameObject world = Go("PanoramaWorldUI", panoramaUI);
        // Direction(-25, -35) turns forward by a yaw of -25 and an x angle of 35 degrees. Scaled
        // by 4, it places the switch 4 units from the sphere's centre; Home sits at yaw 0 with an
        // x angle of 40.
        Switch("PreviousPanorama", world, PanoramaSwitch.SwitchType.Previous, Direction(-25f, -35f) * 4f);
        Switch("Home", world, PanoramaSwitch.SwitchType.Home, Direction(0f, -40f) * 4f);
        Switch("NextPanorama", world, PanoramaSwitch.SwitchType.Next, Direction(25f, -35f) * 4f);

        // The button menu that a Cardboard tap opens, and the one that is always on
        GameObject menu = Go("VRButtonMenu", world);
        // The Animator gets its controller only after the buttons exist, at the end of this block.
        Animator animator = Add<Animator>(menu);
        VRButtonMenu buttonMenu = Add<VRButtonMenu>(menu);
        CopyRotation copy = Add<CopyRotation>(menu);
        copy.speed = 5f;
        // The menu follows PanoRendererDuo's rotation at speed 5, so that parent must already
        // exist from BuildCameras.
        Inspector.Set(copy, "fromRotationObject", new List<Transform> { this["PanoRendererDuo"].transform });
        GameObject rotation = Go("VRButtonMenuRotation", menu);
        GameObject holder = Ui("VRButtonMenuButtons", rotation);
        Add<Canvas>(holder);
        buttonMenu.ButtonMenuRotationTransform = rotation.transform;
        buttonMenu.ButtonHolder = holder;
        // The menu's buttons share one CanvasGroup on their holder.
        buttonMenu.ButtonCanvasGroup = Add<CanvasGroup>(holder);
        Btn("VRMenuBackButton", holder, "Back", (panorama, nameof(PanoramaManager.ReturnToMenu)));
        Btn("VRMenuPlayPauseButton", holder, "Play/Pause", (videoManager, nameof(VideoManager.PlayPause)));
        // Same pair of calls as the overlay's Cardboard buttons, in the same order.
        Btn("VRMenuCardboardButton", holder, "Cardboard off", (switcher, nameof(CameraSwitcher.ToggleCardboardMode)), (subtitles, nameof(SubtitleManager.UpdateCameraSet)));
        animator.runtimeAnimatorController = ButtonMenuController();

        GameObject alwaysOn = Ui("VRButtonMenuAlwaysOn", world);
        Add<Canvas>(alwaysOn);
        Btn("AlwaysOnBackButton", alwaysOn, "Back", (panorama, nameof(PanoramaManager.ReturnToMenu)));
        Btn("AlwaysOnPlayPauseButton", alwaysOn, "Play/Pause", (videoManager, nameof(VideoManager.PlayPause)));

        // Both menus are handed to the manager: the animated one and the one that is always on.
        menuManager.ButtonMenu = menu;
        menuManager.ButtonMenuAlwaysOn = alwaysOn;

        // Subtitles: on the screen's centre in single screen mode, in front of each eye in Cardboard
        GameObject subtitleParent = Go("Subtitles", this["SubtitleManager"]);
        // The loop gives names such as SubtitleLeftEyeCanvas and SubtitleLeftEyeText, which
        // WireManagers reads. The parent sits under the SubtitleManager object, so BuildManagers
        // must have made it.
        foreach (string side in new[] { "Center", "LeftEye", "RightEye" })
        {
            GameObject canvas = Ui("Subtitle" + side + "Canvas", subtitleParent);
            Add<Canvas>(canvas);
            Label("Subtitle" + side + "Text", canvas, string.Empty);
        }
    }

    /// <summary>
    /// Each eye gets its own material instance and its own 64 by 32 placeholder texture, so
    /// changing one eye's texture leaves the other alone.
    /// </summary>
    void Sphere(string name, GameObject parent)
    {
        GameObject go = Go(name, parent);
        Add<MeshFilter>(go);
        MeshRenderer renderer = Add<MeshRenderer>(go);
        renderer.material = new Material(Shader.Find("Unlit/Texture")) { name = name + "Material" };
        renderer.material.mainTexture = MakeTexture("SphereBackground", 64, 32);
    }

    /// <summary>A panorama switch: a gaze target (box collider, HoverableObject layer) with a button and the target's description.</summary>
    PanoramaSwitch Switch(string name, GameObject parent, PanoramaSwitch.SwitchType type, Vector3 position)
    {
        GameObject go = Ui(name, parent);
        // The gaze target is on the HoverableObject layer, which the ViewChecks ray against.
        go.layer = LayerMask.NameToLayer("HoverableObject");
        go.transform.localPosition = position;
        // LookRotation needs a non-zero direction. The tablet switches sit at zero and keep their
        // default rotation; the in-sphere ones face outward along their position.
        if (position != Vector3.zero)
            go.transform.rotation = Quaternion.LookRotation(position);
        Add<BoxCollider>(go);
        PanoramaSwitch panoramaSwitch = Add<PanoramaSwitch>(go);
        panoramaSwitch.type = type;
        // Next maps to NextPanorama and Previous to PreviousPanorama; any other type falls to
        // Home.
        string method = type == PanoramaSwitch.SwitchType.Next ? nameof(PanoramaSwitch.NextPanorama)
            : type == PanoramaSwitch.SwitchType.Previous ? nameof(PanoramaSwitch.PreviousPanorama) : nameof(PanoramaSwitch.Home);
        Button button = Btn(name + "Button", go, type.ToString(), (panoramaSwitch, method));
        panoramaSwitch.DescriptionText = Label(name + "Description", go, string.Empty);
        // The gaze progress panel starts asleep; its filled bar is handed to the switch below.
        GameObject progressPanel = Ui(name + "Progress", go, active: false);
        Image bar = Img(name + "ProgressBar", progressPanel);
        bar.type = Image.Type.Filled;
        Inspector.Set(panoramaSwitch, ("activationButton", button), ("parentTransform", go.GetComponent<RectTransform>()), ("progressPanel", progressPanel), ("progressBar", bar));
        return panoramaSwitch;
    }

    /// <summary>
    /// Turns the forward vector by the negated pitch around x and the yaw around y, giving a unit
    /// direction; callers scale it to a distance.
    /// </summary>
    static Vector3 Direction(float yaw, float pitch)
    {
        return Quaternion.Euler(-pitch, yaw, 0f) * Vector3.forward;
    }

    #endregion

    #region Main UI (portrait menus)

    /// <summary>
    /// Builds the portrait menus on MainUICanvas: the navigation drawer, four windows with their
    /// app bars and the settings controls, and the drawer's closing area last. Buttons that take a
    /// window as argument are bound only at the end, once every window exists.
    /// </summary>
    void BuildMainUI(GameObject canvas)
    {
        RectTransform canvasRect = canvas.GetComponent<RectTransform>();
        // The same dpi/160 factor that Canvas used; on the phone 480/160 = 3 gives 1080/3 = 360 by
        // 1920/3 = 640.
        float scale = Screen.dpi / 160f;
        canvasRect.sizeDelta = new Vector2(Screen.width / scale, Screen.height / scale);

        // This sprite exists only because RegisterResources ran before this method.
        Image background = Img("MenuBackground", canvas, Resources.Load<Sprite>("Backgrounds/Background"));
        Add<BackgroundChange>(background.gameObject);

        NavDrawer navDrawer = Get<NavDrawer>("NavDrawer");
        MenuStates menuStates = Get<MenuStates>("MenuStates");
        Search search = Get<Search>("Search");
        TutorialManager tutorial = Get<TutorialManager>("TutorialManager");
        Settings settings = Get<Settings>("Settings");

        // The navigation drawer, under the windows: the current window slides aside to show it
        GameObject drawer = Ui("NavDrawerPanel", canvas);
        Img("NavDrawerLogo", drawer);
        // The three nav buttons are made without calls; they are bound near the end, once their
        // windows' MenuStates exist.
        GameObject navObjects = Btn("NavObjectsButton", drawer, "Objects").gameObject;
        GameObject navContact = Btn("NavContactButton", drawer, "Contact").gameObject;
        GameObject navSettings = Btn("NavSettingsButton", drawer, "Settings").gameObject;
        Btn("NavTutorialButton", drawer, "Tutorial", (navDrawer, nameof(NavDrawer.ToggleDrawer)), (tutorial, nameof(TutorialManager.StartTutorial)));
        Btn("NavObjectBrowserButton", drawer, "VR browser", (navDrawer, nameof(NavDrawer.ToggleDrawer)), (Get<ObjectBrowser>("ObjectBrowser"), nameof(ObjectBrowser.StartObjectBrowser)));
        // Tr by name finds the label that Btn made as the button's name plus Label, so each Tr
        // must follow its Btn.
        Tr("NavObjectsButtonLabel", "Nav_Home");
        Tr("NavContactButtonLabel", "Nav_Contact");
        Tr("NavSettingsButtonLabel", "Nav_Settings");
        Tr("NavTutorialButtonLabel", "Nav_Tutorial");
        Tr("NavObjectBrowserButtonLabel", "Nav_ObjectBrowser");

        // Objects: the tile menu
        GameObject objectWindow = Window("ObjectWindow", canvas, MenuStates.State.ObjectView);
        GameObject appBar = AppBar("ObjectAppBar", objectWindow);
        Btn("MenuButton", appBar, "Menu", (navDrawer, nameof(NavDrawer.ToggleDrawer)));
        Img("AppBarLogo", appBar);
        Add<IColorMaterial>(Label("ObjectWindowTitle", appBar, string.Empty).gameObject).Type = IColorMaterial.ComponentType.Text;
        Btn("SearchButton", appBar, "Search", (search, nameof(Search.OpenSearch)));
        // The search bar starts asleep; Search turns it on and hides the title, buttons and logo
        // listed in WireManagers.
        GameObject searchBar = Ui("SearchBar", appBar, active: false);
        GameObject input = Ui("SearchInput", searchBar);
        Add<InputField>(input);
        Tr(Label("SearchPlaceholder", input, "Search").gameObject, "Search");
        // The input object has an InputField and no Button, so PersistentCall wires
        // InputField.onValueChanged and passes the typed string.
        Bind(input, search, nameof(Search.OnCharacterInput));
        // Bind already wired the listener, so the button works once Search wakes it.
        Btn("CancelQueryButton", searchBar, "Clear", (search, nameof(Search.CancelQuery))).gameObject.SetActive(false);
        Img("SearchIcon", searchBar, MakeSprite("SearchIcon"));
        Btn("CloseSearchButton", appBar, "Close search", (search, nameof(Search.CloseSearch))).gameObject.SetActive(false);
        // Makes ObjectTileViewport and ObjectTileList; TileManager gets ObjectTileList as its
        // parent for object tiles.
        TileList("ObjectTile", objectWindow);

        // The VR content of an object, sliding in from the side
        GameObject vrImageWindow = Window("VRImageWindow", canvas, MenuStates.State.VRImageView, active: false);
        GameObject vrAppBar = AppBar("VRImageAppBar", vrImageWindow);
        Btn("VRImageBackButton", vrAppBar, "Back");
        Label("VRImageWindowTitle", vrAppBar, string.Empty);
        TileList("VRImageTile", vrImageWindow);
        // The window's MenuState is passed as the object argument, so CloseSideWindow receives
        // this window.
        Bind(this["VRImageBackButton"], menuStates, nameof(MenuStates.CloseSideWindow), vrImageWindow.GetComponent<MenuState>());

        // Contact details
        GameObject contactWindow = Window("ContactWindow", canvas, MenuStates.State.NavWindow, active: false);
        GameObject contactBar = AppBar("ContactAppBar", contactWindow);
        Btn("ContactMenuButton", contactBar, "Menu", (navDrawer, nameof(NavDrawer.ToggleDrawer)));
        Tr(Label("ContactTitle", contactBar, "Contact").gameObject, "Contact");
        Label("ContactAddress", contactWindow, string.Empty);
        // The text names PhoneText, EmailText and WebsiteText are read by ContactDetailsManager in
        // BuildDataManagers.
        Link<PhoneLink>("PhoneButton", contactWindow, "PhoneText");
        Link<EmailLink>("EmailButton", contactWindow, "EmailText");
        Link<WebsiteLink>("WebsiteButton", contactWindow, "WebsiteText");
        GameObject social = Ui("SocialMedia", contactWindow);
        SocialMedia socialMedia = Add<SocialMedia>(social);
        Tr(Label("FollowUsText", social, "Follow us").gameObject, "FollowUs");
        // These social links get no text name, so they get no linkText; the label argument only
        // names the button.
        Inspector.Set(socialMedia,
            ("facebookButton", Link<WebsiteLink>("FacebookButton", social, null, "Facebook")),
            ("twitterButton", Link<WebsiteLink>("TwitterButton", social, null, "Twitter")),
            ("googlePlusButton", Link<WebsiteLink>("GooglePlusButton", social, null, "Google+")),
            ("websiteButton", Link<WebsiteLink>("SocialWebsiteButton", social, null, "Website")),
            ("socialMediaCollectionButton", social));

        // Settings
        GameObject settingsWindow = Window("SettingsWindow", canvas, MenuStates.State.NavWindow, active: false);
        GameObject settingsBar = AppBar("SettingsAppBar", settingsWindow);
        Btn("SettingsMenuButton", settingsBar, "Menu", (navDrawer, nameof(NavDrawer.ToggleDrawer)));
        Tr(Label("SettingsTitle", settingsBar, "Settings").gameObject, "Settings");
        // Each toggle's initial state matches a default: Wi-Fi only and VR menu always on start
        // off, 3D sound and subtitles start on.
        Tgl("WifiOnlyToggle", settingsWindow, "Wi-Fi only", false, settings, nameof(Settings.SetWifiToggle));
        Tgl("ThreeDSoundToggle", settingsWindow, "3D sound", true, settings, nameof(Settings.Set3DSoundToggle));
        Tgl("SubtitlesToggle", settingsWindow, "Subtitles", true, settings, nameof(Settings.SetVRSubtitlesToggle));
        Tgl("VRMenuAlwaysOnToggle", settingsWindow, "VR menu always on", false, settings, nameof(Settings.SetVRMenuButtonAlwaysOn));
        GameObject quality = Ui("VideoQuality", settingsWindow);
        ToggleGroup qualityGroup = Add<ToggleGroup>(quality);
        Tr(Label("VideoQualityLabel", quality, "Video quality").gameObject, "VideoQuality");
        // One toggle per TargetVideoResolutionSuffix value. For _1440p, the name is
        // VideoQuality_1440p, the label is 1440p after TrimStart('_'), and it is the only one that
        // starts on.
        foreach (TargetVideoResolutionSuffix suffix in Enum.GetValues(typeof(TargetVideoResolutionSuffix)))
        {
            Toggle toggle = Tgl("VideoQuality" + suffix, quality, suffix.ToString().TrimStart('_'), suffix == TargetVideoResolutionSuffix._1440p, settings, nameof(Settings.VideoQuality));
            // The group is set after Tgl, so the isOn values above were set without the group's
            // exclusion.
            toggle.group = qualityGroup;
        }
        GameObject headtracking = Ui("Headtracking", settingsWindow);
        RadioGroup radioGroup = Add<RadioGroup>(headtracking);
        Tr(Label("HeadtrackingLabel", headtracking, "Head tracking").gameObject, "Headtracking");
        GameObject vrOne = Btn("HeadtrackerVROne", headtracking, "VR ONE").gameObject;
        RadioButton radio = Add<RadioButton>(vrOne);
        Inspector.Set(radio, ("radioButtonName", CameraSwitcher.Headtracker.VROne.ToString()),
            ("radioOn", Img("HeadtrackerVROneOn", vrOne).gameObject), ("radioOff", Img("HeadtrackerVROneOff", vrOne).gameObject));
        // The radio is turned on before any listener of the group exists; the group receives it in
        // its list just after.
        radio.TurnOn();
        Inspector.Set(radioGroup, "radioButtons", new List<RadioButton> { radio });
        // The enum is cast to int because PersistentCall carries only an int or bool as a fixed
        // value; Call passes it instead of the button's event value.
        Bind(vrOne, settings, nameof(Settings.SetHeadtracker), intArgument: (int)CameraSwitcher.Headtracker.VROne);
        // A second PersistentCall on the same button passes the radio itself as its object
        // argument.
        Bind(vrOne, radioGroup, nameof(RadioGroup.SwitchToRadioButton), radio);

        GameObject cardboard = Ui("CardboardSettings", settingsWindow);
        Add<HideUIElement>(cardboard).HideType = HideUIElement.HideWhenTypeEnum.tablet;
        Tr(Label("CardboardScaleLabel", cardboard, "VR viewer").gameObject, "CardboardScale");
        GameObject dropdown = Ui("CardboardScalingDropdown", cardboard);
        Add<Dropdown>(dropdown);
        CardboardScalingSettingsUI scalingUI = Add<CardboardScalingSettingsUI>(dropdown);
        // The distortion toggle calls the scaling UI component, which sits on the dropdown object;
        // the dropdown itself gets no call.
        Toggle distortion = Tgl("VROneDistortionToggle", cardboard, "VR ONE distortion", false, scalingUI, nameof(CardboardScalingSettingsUI.SetDistortionValue));
        Inspector.Set(scalingUI, "vrOneDistortionToggle", distortion);

        WindowGenerator generator = Get<WindowGenerator>("WindowGenerator");
        Btn("ClearCacheButton", settingsWindow, "Clear cache", (generator, nameof(WindowGenerator.ClearCacheFilesWindow)));
        Btn("CancelDownloadsButton", settingsWindow, "Cancel downloads", (generator, nameof(WindowGenerator.CancelAllDownloadsWindow)));
        // Made without calls; BuildDataManagers binds its three refresh calls.
        Btn("RefreshButton", settingsWindow, "Refresh");
        Btn("ResetTutorialButton", settingsWindow, "Reset tutorial", (tutorial, nameof(TutorialManager.ClearPlayerPref)));
        // The version text's content comes from the VersionNumber component, so it starts empty.
        Add<VersionNumber>(Label("VersionText", settingsWindow, string.Empty).gameObject);
        Inspector.Set(Link<UTMTaggedLink>("ZenvoDexLink", settingsWindow, null, "Made by ZenvoDex"), "link", "https://www.zenvodex.example/vr-viewer");
        Tr("WifiOnlyToggleLabel", "WifiOnly");
        Tr("ThreeDSoundToggleLabel", "3DSound");
        Tr("SubtitlesToggleLabel", "Subtitles");
        Tr("VRMenuAlwaysOnToggleLabel", "VRMenuButtonsAlwaysOn");
        Tr("VROneDistortionToggleLabel", "VROneDistortion");
        Tr("ClearCacheButtonLabel", "ClearCache");
        Tr("CancelDownloadsButtonLabel", "CancelDownloads");
        Tr("RefreshButtonLabel", "Refresh");

        // Each nav button passes its window's MenuState to ChangeMenu, which is why these binds
        // wait until all three windows exist.
        Bind(navObjects, menuStates, nameof(MenuStates.ChangeMenu), objectWindow.GetComponent<MenuState>());
        Bind(navContact, menuStates, nameof(MenuStates.ChangeMenu), contactWindow.GetComponent<MenuState>());
        Bind(navSettings, menuStates, nameof(MenuStates.ChangeMenu), settingsWindow.GetComponent<MenuState>());

        // Tapping beside the open drawer closes it
        Btn("NavDrawerDeactivationArea", canvas, null, (navDrawer, nameof(NavDrawer.ToggleDrawer)));
    }

    /// <summary>
    /// A menu window: its background image carries IColorMaterial as Background, and its MenuState
    /// records which state the window belongs to. Both the contact and settings windows use
    /// NavWindow.
    /// </summary>
    GameObject Window(string name, GameObject canvas, MenuStates.State state, bool active = true)
    {
        GameObject window = Ui(name, canvas, active);
        Add<IColorMaterial>(Img(name + "Background", window).gameObject).Type = IColorMaterial.ComponentType.Background;
        Add<MenuState>(window).State = state;
        return window;
    }

    /// <summary>
    /// The app bar is an image whose color type is AppBar; its buttons are children of the image
    /// object.
    /// </summary>
    GameObject AppBar(string name, GameObject window)
    {
        Image bar = Img(name, window);
        Add<IColorMaterial>(bar.gameObject).Type = IColorMaterial.ComponentType.AppBar;
        return bar.gameObject;
    }

    /// <summary>A scrolling tile list; the viewport's 2D trigger loads the thumbnails of the tiles it overlaps.</summary>
    void TileList(string tileKind, GameObject window)
    {
        // The viewport's 400 by 1200 trigger is what TileThumbnailHandler checks the tiles' 360 by
        // 200 colliders against. The list under it is named after the tile kind plus List.
        GameObject viewport = Ui(tileKind + "Viewport", window);
        BoxCollider2D area = Add<BoxCollider2D>(viewport);
        area.size = new Vector2(400f, 1200f);
        TileThumbnailHandler handler = Add<TileThumbnailHandler>(viewport);
        Inspector.Set(handler, ("holderCollider", area), ("holderTransform", viewport.GetComponent<RectTransform>()));
        Ui(tileKind + "List", viewport);
    }

    /// <summary>
    /// Makes a button with a T link component whose OpenLink is bound to the click. A label goes in
    /// only when textName is given. Inside this class the bare name Link is this method, so
    /// global:: reaches the component's OpenLink name.
    /// </summary>
    T Link<T>(string name, GameObject parent, string textName, string label = null) where T : Link
    {
        Button button = Btn(name, parent, label);
        T link = Add<T>(button.gameObject);
        Bind(button.gameObject, link, nameof(global::Link.OpenLink));
        if (textName != null)
            Inspector.Set(link, "linkText", Label(textName, button.gameObject, string.Empty));
        return link;
    }

    /// <summary>
    /// Three slides, each with its text and an on and an off dot; the counts must match the
    /// Range(1, 3) in WireManagers.
    /// </summary>
    void BuildTutorial(GameObject canvas)
    {
        GameObject overlay = Ui("TutorialOverlay", canvas, active: false);
        GameObject dots = Ui("TutorialDots", overlay);
        for (int i = 1; i <= 3; i++)
        {
            Image slide = Img("TutorialSlide" + i, overlay, MakeSprite("TutorialSlide" + i));
            Tr(Label("TutorialSlide" + i + "Text", slide.gameObject, string.Empty).gameObject, "Tutorial_" + i);
            Img("TutorialDot" + i + "On", dots, MakeSprite("DotOn"));
            Img("TutorialDot" + i + "Off", dots, MakeSprite("DotOff"));
        }
        Btn("CloseTutorialButton", overlay, "Start", (Get<TutorialManager>("TutorialManager"), nameof(TutorialManager.CloseTutorial)));
        // The close button's label is made by Btn as CloseTutorialButtonLabel, so this lookup
        // follows it.
        Tr("CloseTutorialButtonLabel", "Tutorial_Close");
    }

    #endregion

    #region Splash, loading, windows

    /// <summary>
    /// The splash image and video both start asleep; SplashManager shows one of them.
    /// </summary>
    void BuildSplash(GameObject canvas)
    {
        Img("SplashImage", canvas).gameObject.SetActive(false);
        GameObject video = Ui("SplashVideo", canvas, active: false);
        Add<RawImage>(video);
        Add<AspectRatioFitter>(video);
        Add<MediaPlayerCtrl>(video);
        // The Button is added before Bind so that PersistentCall finds it and wires SkipVideo to a
        // click; without it the call would log its missing-event error.
        Add<Button>(video);
        Bind(video, Get<SplashManager>("SplashManager"), nameof(SplashManager.SkipVideo));
    }

    void BuildLoading(GameObject canvas)
    {
        Image circle = Img("BlackCircleLoading", canvas, loadingSprite);
        circle.gameObject.SetActive(false);
        // The circle starts asleep; LoadingScreen receives it as blackCircleLoadingScreen.
        Add<CircleLoading>(circle.gameObject);
    }

    void BuildWindows(GameObject canvas)
    {
        // Copies the size MainUICanvas got in BuildMainUI, so this step must follow it.
        canvas.GetComponent<RectTransform>().sizeDelta = this["MainUICanvas"].GetComponent<RectTransform>().sizeDelta;
        WindowManager manager = Add<WindowManager>(canvas);
        Inspector.Set(manager, "windowCanvasTransform", canvas.transform);
    }

    /// <summary>
    /// One loading screen for each of LeftEye, RightEye, Center and MainUI. Each holder stays awake
    /// under the VRLoadingScreenManager object, and its panel starts asleep.
    /// </summary>
    void BuildVRLoadingScreens()
    {
        GameObject managerObject = this["VRLoadingScreenManager"];
        foreach (string side in new[] { "LeftEye", "RightEye", "Center", "MainUI" })
        {
            GameObject holder = Go(side + "LoadingScreen", managerObject);
            VRLoadingScreen screen = Add<VRLoadingScreen>(holder);
            GameObject panel = Ui(side + "LoadingPanel", holder, active: false);
            screen.ParentObject = panel;
            screen.UICanvas = Add<Canvas>(panel);
            screen.BlackLoadingImage = Img(side + "BlackScreen", panel);
            screen.LoadingCircleImage = Img(side + "LoadingCircle", panel, loadingSprite);
            // Filled type lets the loading circle show partial progress.
            screen.LoadingCircleImage.type = Image.Type.Filled;
            screen.LoadingProgressText = Label(side + "LoadingProgress", panel, string.Empty);
            screen.DescriptionText = Label(side + "LoadingDescription", panel, string.Empty);
        }
    }

    #endregion

    #region Object browser (VR menu of the objects)

    /// <summary>
    /// The object browser rig sits under Master with its own canvas, sky sphere and duo camera
    /// pair, scaled like the main duo rig.
    /// </summary>
    void BuildObjectBrowser()
    {
        GameObject rig = Go("ObjectBrowserRig", Root);
        Add<Canvas>(Ui("ObjectBrowserCanvas", rig));
        GameObject sky = Go("ObjectBrowserSkySphere", rig);
        Add<MeshFilter>(sky);
        Add<MeshRenderer>(sky).material = new Material(Shader.Find("Unlit/Texture")) { name = "ObjectBrowserSky" };

        GameObject duo = Go("ObjectBrowserDuo", rig);
        Add<VROneSDKHead>(duo);
        Add<VrHeadTracking>(duo);
        Camera left = Cam("ObjectBrowserLeftCamera", duo);
        Camera right = Cam("ObjectBrowserRightCamera", duo);
        CardboardScaler(duo, left, right);

        foreach (RowSwitcher.SwitchType type in new[] { RowSwitcher.SwitchType.Next, RowSwitcher.SwitchType.Previous })
        {
            // The type's name gives NextRowButton and PreviousRowButton, plus NextRowText and
            // PreviousRowText, the names WireManagers reads.
            string name = type + "RowButton";
            GameObject go = Ui(name, rig);
            go.layer = LayerMask.NameToLayer("HoverableObject");
            // Next uses an x angle of -35 degrees and Previous +35. At 530 units, each button sits
            // about 530 * sin 35 ≈ 304 units off the horizontal plane and 530 * cos 35 ≈ 434 units
            // ahead, facing outward.
            go.transform.localPosition = Direction(0f, type == RowSwitcher.SwitchType.Next ? 35f : -35f) * 530f;
            go.transform.rotation = Quaternion.LookRotation(go.transform.localPosition);
            Add<BoxCollider>(go).size = new Vector3(200f, 60f, 1f);
            Add<Image>(go).sprite = uiSprite;
            Add<Button>(go);
            RowSwitcher switcher = Add<RowSwitcher>(go);
            switcher.switchType = type;
            Label(type + "RowText", go, string.Empty);
        }
    }

    #endregion

    #region Data managers

    /// <summary>
    /// Makes the data managers under Master, gives their references to Master and the tile manager,
    /// and wires the contact manager to the contact window's texts and links.
    /// </summary>
    void BuildDataManagers(Master master)
    {
        AppDetails appDetails = Add<AppDetails>(Go("AppDetails", Root));
        ContactDetailsManager contact = Add<ContactDetailsManager>(Go("ContactDetailsManager", Root));
        LanguageManager language = Add<LanguageManager>(Go("LanguageManager", Root));
        TileDocumentManager tileDocument = Add<TileDocumentManager>(Go("TileDocumentManager", Root));
        GameObject tiles = Go("TileManager", Root);
        TileManager tileManager = Add<TileManager>(tiles);
        // TileLoader shares the TileManager object; BuildPrefabs finds it there by that name.
        TileLoader tileLoader = Add<TileLoader>(tiles);

        Inspector.Set(master,
            ("appDetails", appDetails),
            ("contactDetailsManager", contact),
            ("languageManager", language),
            ("tileDocumentManager", tileDocument),
            ("tileManager", tileManager));

        contact.ContactDetailText = Get<Text>("ContactAddress");
        contact.PhoneText = Get<Text>("PhoneText");
        contact.EmailText = Get<Text>("EmailText");
        contact.WebsiteText = Get<Text>("WebsiteText");
        contact.PhoneLink = Get<PhoneLink>("PhoneButton");
        contact.EmailLink = Get<EmailLink>("EmailButton");
        contact.WebsiteLink = Get<WebsiteLink>("WebsiteButton");
        contact.SocialMedia = Get<SocialMedia>("SocialMedia");

        // The tile lists and windows come from BuildMainUI's TileList calls and windows.
        Inspector.Set(tileManager,
            ("objectTileParent", this["ObjectTileList"]),
            ("objectWindow", Rect("ObjectWindow")),
            ("vrImageParent", this["VRImageTileList"]),
            ("vrImageWindowTitle", Get<Text>("VRImageWindowTitle")),
            ("vrImageWindow", Rect("VRImageWindow")),
            ("tileLoader", tileLoader));

        // Refresh reloads the documents
        GameObject refresh = this["RefreshButton"];
        // Three calls on one button make three PersistentCall components; a click runs them in the
        // order bound.
        Bind(refresh, tileDocument, nameof(TileDocumentManager.RefreshTileDocument));
        Bind(refresh, contact, nameof(ContactDetailsManager.RefreshContactDetails));
        Bind(refresh, appDetails, nameof(AppDetails.UpdateAppDetailsXML));
    }

    #endregion

    #region Prefabs

    /// <summary>
    /// Builds the tile, browser tile and hotspot templates with buildingPrefab set, so their part
    /// names stay out of the registry and their calls wait for the copies to wake.
    /// </summary>
    void BuildPrefabs()
    {
        buildingPrefab = true;

        TileLoader loader = Get<TileLoader>("TileManager");
        // The tile templates go to the loader's serialized fields rather than to the scene.
        Inspector.Set(loader,
            ("objectTilePrefab", ObjectTilePrefab()),
            ("vrImageTilePrefab", VRContentTilePrefab<VRImageTile>("VRImageTile")),
            ("vrVideoTilePrefab", VRContentTilePrefab<VRVideoTile>("VRVideoTile")));
        BrowserTilePrefab();
        HotspotPrefab();

        // Cleared so later Go and Bind calls register and wire again.
        buildingPrefab = false;
    }

    /// <summary>
    /// A template under prefabRoot, recorded in Prefabs by name; a second template with the same
    /// name would replace the first in the dictionary.
    /// </summary>
    GameObject Prefab(string name)
    {
        GameObject go = Ui(name, prefabRoot);
        Prefabs[name] = go;
        return go;
    }

    /// <summary>The parts every tile has: background button, thumbnail, loading circle, description.</summary>
    T TileBase<T>(GameObject go, string tag) where T : Tile
    {
        // TileBase parts are named after the template (for example ObjectTileThumbnail), but as
        // prefab parts they are not registered.
        go.tag = tag;
        Add<Image>(go).sprite = uiSprite;
        Button button = Add<Button>(go);
        Add<CanvasGroup>(go);
        Add<LayoutElement>(go);
        // The 360 by 200 collider is what the viewport's 2D trigger in TileList detects.
        Add<BoxCollider2D>(go).size = new Vector2(360f, 200f);
        T tile = Add<T>(go);
        tile.TileButton = button;
        tile.Thumbnail = Add<RawImage>(Ui(go.name + "Thumbnail", go));
        GameObject circle = Img(go.name + "LoadingIcon", go, loadingSprite).gameObject;
        CircleLoading loading = Add<CircleLoading>(circle);
        Inspector.Set(tile, "circleLoadIcon", loading);
        tile.DescriptionText = Label(go.name + "Description", go, string.Empty);
        return tile;
    }

    GameObject ObjectTilePrefab()
    {
        GameObject go = Prefab("ObjectTile");
        ObjectTile tile = TileBase<ObjectTile>(go, "ObjectTile");
        // Bound in prefab mode: each copy of the tile wires ExecuteTile to its own Button when it
        // wakes, calling its own tile.
        Bind(go, tile, nameof(Tile.ExecuteTile));
        Inspector.Set(tile,
            ("moreInfoLink", Link<WebsiteLink>("MoreInfoLink", go, null, "More info")),
            ("youtubeLink", Link<YoutubeLink>("YoutubeLink", go, null, "YouTube")));
        // Prefab labels are not registered, so Child walks down from the template instead of using
        // Tr by name. Link's Btn named the label MoreInfoLinkLabel.
        Tr(Child(Child(go, "MoreInfoLink"), "MoreInfoLinkLabel"), "MoreInfo");
        Tr(Child(Child(go, "YoutubeLink"), "YoutubeLinkLabel"), "Youtube");
        return go;
    }

    GameObject VRContentTilePrefab<T>(string name) where T : VRContentTile
    {
        GameObject go = Prefab(name);
        // Image and video tiles both use the VRImageTile tag.
        T tile = TileBase<T>(go, "VRImageTile");
        Bind(go, tile, nameof(Tile.ExecuteTile));
        Button preload = Btn(name + "PreloadButton", go, null, (tile, nameof(VRContentTile.PreloadContent)));
        Image progress = Img(name + "PreloadProgress", preload.gameObject);
        progress.type = Image.Type.Filled;
        Inspector.Set(tile,
            ("preloaderTrigger", preload),
            ("preloaderImage", preload.GetComponent<Image>()),
            ("preloaderProgressSprite", progress),
            ("sprites", Inspector.NewNested(typeof(VRContentTile), "Sprites",
                ("DownloadSprite", MakeSprite("DownloadIcon")),
                ("TrashSprite", MakeSprite("TrashIcon")),
                ("CancelSprite", MakeSprite("CancelIcon")))));
        return go;
    }

    /// <summary>
    /// Built like TileBase but without it: no LayoutElement, no 2D collider and no bound click.
    /// Gaze activation goes through the BrowserTileActivator child on the HoverableObject layer.
    /// </summary>
    void BrowserTilePrefab()
    {
        GameObject go = Prefab("BrowserTile");
        go.GetComponent<RectTransform>().sizeDelta = new Vector2(300f, 200f);
        go.tag = "Untagged";
        Add<Image>(go).sprite = uiSprite;
        Add<Button>(go);
        Add<CanvasGroup>(go);
        ObjectBrowserTile tile = Add<ObjectBrowserTile>(go);
        tile.Thumbnail = Add<RawImage>(Ui("BrowserTileThumbnail", go));
        CircleLoading loading = Add<CircleLoading>(Img("BrowserTileLoadingIcon", go, loadingSprite).gameObject);
        Inspector.Set(tile, "circleLoadIcon", loading);
        tile.DescriptionText = Label("BrowserTileDescription", go, string.Empty);

        GameObject activatorObject = Ui("BrowserTileActivator", go);
        activatorObject.layer = LayerMask.NameToLayer("HoverableObject");
        Add<BoxCollider>(activatorObject).size = new Vector3(300f, 200f, 1f);
        BrowserTileActivator activator = Add<BrowserTileActivator>(activatorObject);
        GameObject progressPanel = Ui("BrowserTileProgress", activatorObject, active: false);
        Image bar = Img("BrowserTileProgressBar", progressPanel);
        bar.type = Image.Type.Filled;
        Inspector.Set(activator, ("parentTransform", go.GetComponent<RectTransform>()), ("progressPanel", progressPanel), ("progressBar", bar));
    }

    void HotspotPrefab()
    {
        GameObject go = Prefab("Hotspot");
        // The template sits on the Hotspots layer; its sphere collider has radius 1.
        go.layer = LayerMask.NameToLayer("Hotspots");
        Add<SphereCollider>(go).radius = 1f;
        Hotspot hotspot = Add<Hotspot>(go);

        GameObject pointer = Ui("HotspotPointer", go);
        Add<Canvas>(pointer);
        CanvasGroup pointerGroup = Add<CanvasGroup>(pointer);
        Image graphic = Img("HotspotGraphic", pointer, MakeSprite("TeleportIcon"));
        Add<Pulsating>(Img("HotspotPulse", pointer).gameObject);
        Button pointerButton = Add<Button>(pointer);
        // PersistentCall.Add is used directly because Bind has no bool argument; Activate receives
        // true in place of the button's event value.
        PersistentCall.Add(pointer, hotspot, nameof(Hotspot.Activate), boolArgument: true);

        GameObject content = Ui("HotspotContent", go);
        Add<Canvas>(content);
        CanvasGroup contentGroup = Add<CanvasGroup>(content);
        Text text = Label("HotspotText", content, string.Empty);
        Image close = Img("HotspotCloseIcon", content, MakeSprite("CloseIcon"));
        Btn("HotspotCloseButton", close.gameObject, null, (hotspot, nameof(Hotspot.HideContentManually)));
        Button urlButton = Btn("HotspotURLButton", content, "Open link", (hotspot, nameof(Hotspot.OpenURL)));

        // Two WarpLoaders, one for teleport and one for the URL, each with its own progress image.
        WarpLoader teleport = Add<WarpLoader>(Ui("TeleportLoader", content));
        Inspector.Set(teleport, "progressImage", Img("TeleportProgress", teleport.gameObject));
        WarpLoader url = Add<WarpLoader>(Ui("URLLoader", content));
        Inspector.Set(url, "progressImage", Img("URLProgress", url.gameObject));

        Inspector.Set(hotspot,
            ("contentUIText", text),
            ("closeIcon", close),
            ("pointerCanvasGroup", pointerGroup),
            ("contentCanvasGroup", contentGroup),
            ("urlButton", urlButton),
            ("graphicOverlay", graphic),
            ("informationalSprite", MakeSprite("InformationIcon")),
            ("parentTransform", go.GetComponent<RectTransform>()));
    }

    #endregion

    #region Resources

    /// <summary>
    /// Registers what the Resources folder held: the default thumbnail, twelve background sprites
    /// of 1080 by 1920 under Backgrounds/, a languages document when one is found, and the three
    /// window prefabs.
    /// </summary>
    void RegisterResources()
    {
        Resources.Register("Default Thumbnail", MakeTexture("Default Thumbnail", 360, 240));

        foreach (string background in new[] { "AbstractBlue", "Background", "GraySurface", "Lightway", "Neon", "Painting", "UnderTheSea",
            "bravivo", "VR-Woning-Menu", "VR-Sport-Menu", "Teldedex-Menu", "Black-Menu" })
        {
            Resources.Register("Backgrounds/" + background, MakeSprite(background, 1080, 1920));
        }

        // The languages packaged with the app, used when neither the web nor the cache has them
        if (Resources.Load<TextAsset>("Languages") == null)
        {
            // Read only when nothing is registered under Languages; if the packaged file is also
            // missing, nothing is registered.
            string packaged = Path.Combine(AppContext.BaseDirectory, "content", "Languages.xml");
            if (File.Exists(packaged))
                Resources.Register("Languages", new TextAsset(File.ReadAllText(packaged)) { name = "Languages" });
        }

        // The dialog window and its buttons
        buildingPrefab = true;
        // The window prefabs go to Resources and also into Prefabs through Prefab. buildingPrefab
        // keeps their Bind calls unwired.
        Resources.Register("WindowPrefabs/Window", WindowPrefab());
        Resources.Register("WindowPrefabs/Button", WindowButtonPrefab("WindowButton"));
        Resources.Register("WindowPrefabs/Buttons/ExpandableTextButton", WindowButtonPrefab("ExpandableTextButton"));
        buildingPrefab = false;
    }

    /// <summary>
    /// Inside this class the bare name Window is the menu window helper, so global::Window names
    /// the dialog component.
    /// </summary>
    GameObject WindowPrefab()
    {
        GameObject go = Prefab("Window");
        Add<Image>(go).sprite = uiSprite;
        global::Window window = Add<global::Window>(go);
        GameObject header = Ui("WindowHeader", go);
        Image headerImage = Add<Image>(header);
        Text headerText = Label("WindowHeaderText", header, string.Empty);
        Text body = Label("WindowBodyText", go, string.Empty);
        GameObject buttons = Ui("WindowButtons", go);
        Add<HorizontalLayoutGroup>(buttons);
        // OK and the header's X both call CloseWindow; they are bound in prefab mode, so each
        // dialog copy wires them to itself when it wakes.
        Btn("WindowOkButton", buttons, "OK", (window, nameof(global::Window.CloseWindow)));
        Button close = Btn("WindowCloseButton", header, "X", (window, nameof(global::Window.CloseWindow)));

        Inspector.Set(window,
            ("windowHeaderTransform", header.GetComponent<RectTransform>()),
            ("bodyTextTransform", body.GetComponent<RectTransform>()),
            ("windowHeaderImage", headerImage),
            ("windowHeaderText", headerText),
            ("windowBodyText", body),
            ("buttonAreaTransform", buttons.GetComponent<RectTransform>()),
            ("buttonHorizontalGroup", buttons.GetComponent<HorizontalLayoutGroup>()),
            ("closeButton", close));
        return go;
    }

    GameObject WindowButtonPrefab(string name)
    {
        GameObject go = Prefab(name);
        Add<Image>(go).sprite = uiSprite;
        Add<Button>(go);
        Add<LayoutElement>(go);
        // The label is named after the prefab plus Label, for example WindowButtonLabel.
        Label(name + "Label", go, string.Empty);
        return go;
    }

    #endregion

    #region Animator controllers

    /// <summary>
    /// App start-up: load the data while the splash shows (the ZenvoDex movie first if set, then the client's splash:
    /// packaged movie, downloaded movie, downloaded image or the packaged images), wait for the four documents,
    /// build the UI and finish.
    /// </summary>
    static RuntimeAnimatorController AppInitializationController()
    {
        // Declares three triggers and nine bools, then the states and their transitions. The
        // behaviours are created per state, and ShowSplash and ShowClientSplash get separate
        // ShowSplashState instances.
        RuntimeAnimatorController c = new RuntimeAnimatorController();
        foreach (string trigger in new[] { "Start Initializing", "Done Splash", "InitializedUI" })
            c.AddTrigger(trigger);
        foreach (string flag in new[] { "ZenvoDex Movie Splash", "PrepackagedVideoSplash", "IsMovieSplashCached", "IsImageSplashCached",
            "Loaded App Details", "Loaded Language", "Loaded Contact Details", "Loaded Tile Document", "Boot To First Content" })
            c.AddBool(flag);

        c.AddState("Idle");
        c.AddState("LoadAppData", ScriptableBehaviour<LoadAppDataState>());
        c.AddState("ShowSplash", ScriptableBehaviour<ShowSplashState>());
        c.AddState("ShowZenvoDexVideoSplash", ScriptableBehaviour<ShowZenvoDexVideoSplashState>());
        c.AddState("ShowClientSplash", ScriptableBehaviour<ShowSplashState>());
        c.AddState("ShowPackagedVideoSplash", ScriptableBehaviour<ShowPackagedVideoSplash>());
        c.AddState("ShowMovieSplash", ScriptableBehaviour<ShowMovieSplashState>());
        c.AddState("ShowClientImageSplash", ScriptableBehaviour<ShowClientImageSplash>());
        c.AddState("ShowPackagedImageSplash", ScriptableBehaviour<ShowPackagedImageSplash>());
        c.AddState("ExitSplash", ScriptableBehaviour<ExitSplashState>());
        c.AddState("LoadTiles", ScriptableBehaviour<LoadTilesState>());
        c.AddState("InitializeUI", ScriptableBehaviour<InitializeUIState>());
        c.AddState("DoneInitializing", ScriptableBehaviour<DoneInitializingState>());
        c.AddState("Done");

        // Transitions list their conditions after the two state names; LoadAppData to ShowSplash
        // and LoadTiles to InitializeUI have none.
        c.AddTransition("Idle", "LoadAppData", "Start Initializing");
        c.AddTransition("LoadAppData", "ShowSplash");
        c.AddTransition("ShowSplash", "ShowZenvoDexVideoSplash", "ZenvoDex Movie Splash");
        c.AddTransition("ShowSplash", "ShowClientSplash", "!ZenvoDex Movie Splash");
        c.AddTransition("ShowZenvoDexVideoSplash", "ShowClientSplash", "Done Splash");
        c.AddTransition("ShowClientSplash", "ShowPackagedVideoSplash", "PrepackagedVideoSplash");
        // Out of ShowClientSplash, the four branches repeat the earlier flags with a leading '!'.
        // Reading '!' as off, with no packaged video, no cached movie and a cached image, only the
        // ShowClientImageSplash branch matches.
        c.AddTransition("ShowClientSplash", "ShowMovieSplash", "!PrepackagedVideoSplash", "IsMovieSplashCached");
        c.AddTransition("ShowClientSplash", "ShowClientImageSplash", "!PrepackagedVideoSplash", "!IsMovieSplashCached", "IsImageSplashCached");
        c.AddTransition("ShowClientSplash", "ShowPackagedImageSplash", "!PrepackagedVideoSplash", "!IsMovieSplashCached", "!IsImageSplashCached");
        foreach (string splash in new[] { "ShowPackagedVideoSplash", "ShowMovieSplash", "ShowClientImageSplash", "ShowPackagedImageSplash" })
            c.AddTransition(splash, "ExitSplash", "Done Splash");
        // Leaving ExitSplash needs all four document flags, so a document that never loads keeps
        // start-up there.
        c.AddTransition("ExitSplash", "LoadTiles", "Loaded App Details", "Loaded Language", "Loaded Contact Details", "Loaded Tile Document");
        c.AddTransition("LoadTiles", "InitializeUI");
        c.AddTransition("InitializeUI", "DoneInitializing", "InitializedUI");
        c.AddTransition("DoneInitializing", "Done");
        return c;
    }

    /// <summary>
    /// The VR button menu: Inactive, fading in on Activate, Active, fading out on Deactivate; the fades end on Finished.
    /// </summary>
    static RuntimeAnimatorController ButtonMenuController()
    {
        // Three triggers drive four states in a loop: Activate, then Finished, Deactivate and
        // Finished again.
        RuntimeAnimatorController c = new RuntimeAnimatorController();
        c.AddTrigger("Activate");
        c.AddTrigger("Deactivate");
        c.AddTrigger("Finished");
        c.AddState("Inactive", ScriptableBehaviour<ButtonMenuInactiveState>());
        c.AddState("FadeIn", ScriptableBehaviour<ButtonMenuFadeInState>());
        c.AddState("Active", ScriptableBehaviour<ButtonMenuActiveState>());
        c.AddState("FadeOut", ScriptableBehaviour<ButtonMenuFadeOutState>());
        c.AddTransition("Inactive", "FadeIn", "Activate");
        c.AddTransition("FadeIn", "Active", "Finished");
        c.AddTransition("Active", "FadeOut", "Deactivate");
        c.AddTransition("FadeOut", "Inactive", "Finished");
        return c;
    }

    static T ScriptableBehaviour<T>() where T : StateMachineBehaviour
    {
        // CreateInstance with nonPublic true also accepts behaviours whose constructor is not
        // public.
        return (T)Activator.CreateInstance(typeof(T), true);
    }

    #endregion

    #region Building blocks

    /// <summary>
    /// Scene objects must have unique names, and a duplicate throws. In prefab mode the object is
    /// returned unregistered, so template parts may share names.
    /// </summary>
    GameObject Register(GameObject go)
    {
        if (buildingPrefab)
            return go;
        if (objects.ContainsKey(go.name))
            throw new InvalidOperationException("Two scene objects named " + go.name);
        objects[go.name] = go;
        return go;
    }

    /// <summary>A scene object under the parent (asleep while the scene is built).</summary>
    GameObject Go(string name, GameObject parent, bool active = true)
    {
        // A new object starts active at the top of the scene. It is turned off before it is
        // parented so that it is never active outside its sleeping parent. Its own flag is then
        // set as asked, which only matters once the parents wake.
        GameObject go = new GameObject(name);
        go.SetActive(false);
        go.transform.SetParent(parent.transform, false);
        go.SetActive(active);
        return Register(go);
    }

    /// <summary>A UI object (RectTransform).</summary>
    GameObject Ui(string name, GameObject parent, bool active = true)
    {
        // UI objects get a RectTransform, which Rect lookups and sizeDelta settings rely on.
        GameObject go = Go(name, parent, active);
        go.AddComponent<RectTransform>();
        return go;
    }

    GameObject Canvas(string name, bool active = true)
    {
        GameObject go = Ui(name, Root, active);
        Add<Canvas>(go);
        Add<CanvasScaler>(go);
        // The same size rule as BuildMainUI: the pixel size divided by dpi/160, giving 360 by 640
        // on the phone.
        go.GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.height) / (Screen.dpi / 160f);
        return go;
    }

    /// <summary>
    /// Looked up once: the parameterless AddComponent, made generic per type in Add.
    /// </summary>
    static readonly System.Reflection.MethodInfo AddComponentMethod = typeof(GameObject).GetMethod("AddComponent", Type.EmptyTypes);

    T Add<T>(GameObject go) where T : Component
    {
        return (T)Add(go, typeof(T));
    }

    /// <summary>
    /// Returns the component already on the object if there is one, so a second Add of the same
    /// type yields the first, its defaults filled again. Otherwise it adds one through the generic
    /// AddComponent. Transforms are skipped by FillDefaults.
    /// </summary>
    Component Add(GameObject go, Type type)
    {
        Component component = go.GetComponent(type);
        if (component == null)
            component = (Component)AddComponentMethod.MakeGenericMethod(type).Invoke(go, null);
        if (!(component is Transform))
            Inspector.FillDefaults(component);
        return component;
    }

    T Get<T>(string name) where T : Component
    {
        // Throws through the indexer for an unknown name, and with the object's name when the
        // component is missing.
        T component = this[name].GetComponent<T>();
        if (component == null)
            throw new InvalidOperationException(name + " has no " + typeof(T).Name);
        return component;
    }

    RectTransform Rect(string name)
    {
        return Get<RectTransform>(name);
    }

    Text Label(string name, GameObject parent, string text)
    {
        Text label = Add<Text>(Ui(name, parent));
        label.text = text;
        return label;
    }

    Image Img(string name, GameObject parent, Sprite sprite = null)
    {
        Image image = Add<Image>(Ui(name, parent));
        // A null sprite falls back to uiSprite, so every image made here has a sprite.
        image.sprite = sprite ?? uiSprite;
        return image;
    }

    /// <summary>A button with its label (none for an area), calling the given methods when clicked.</summary>
    Button Btn(string name, GameObject parent, string label, params (Component target, string method)[] calls)
    {
        // Image and Button are added before any Bind, so each PersistentCall's immediate Awake
        // finds the Button and wires onClick.
        GameObject go = Ui(name, parent);
        Add<Image>(go).sprite = uiSprite;
        Button button = Add<Button>(go);
        // With no label, the button has no Label child, so Tr by name cannot be used for it.
        if (label != null)
            Label(name + "Label", go, label);
        // One PersistentCall per pair, wired in order; a click runs them in that order.
        foreach (var call in calls)
            Bind(go, call.target, call.method);
        return button;
    }

    Toggle Tgl(string name, GameObject parent, string label, bool isOn, Component target, string method)
    {
        GameObject go = Ui(name, parent);
        Toggle toggle = Add<Toggle>(go);
        // isOn is set before Bind adds the listener, so the initial value calls nothing.
        toggle.isOn = isOn;
        Label(name + "Label", go, label);
        Bind(go, target, method);
        return toggle;
    }

    /// <summary>
    /// Searches direct children only and returns the first match; used for prefab parts, which are
    /// not in the registry.
    /// </summary>
    static GameObject Child(GameObject parent, string name)
    {
        foreach (Transform child in parent.transform)
            if (child.gameObject.name == name)
                return child.gameObject;
        throw new InvalidOperationException(parent.name + " has no child " + name);
    }

    /// <summary>The text of the label is the language's text with this id.</summary>
    void Tr(GameObject label, string id)
    {
        // Add returns an existing LanguageText if the label already has one, then its id is set.
        Inspector.Set(Add<LanguageText>(label), "id", id);
    }

    void Tr(string labelName, string id)
    {
        Tr(this[labelName], id);
    }

    /// <summary>
    /// The event component (Button, Toggle, InputField or Dropdown) must already be on source: the
    /// immediate Awake picks it, and the wired flag stops a later look.
    /// </summary>
    void Bind(GameObject source, Component target, string method, UnityEngine.Object argument = null, int? intArgument = null)
    {
        PersistentCall call = PersistentCall.Add(source, target, method, argument, intArgument);
        // A scene's persistent calls are in the serialized event: they are called on objects that never woke up too
        if (!buildingPrefab)
            call.Awake();
    }

    static Texture2D MakeTexture(string name, int width, int height)
    {
        // Textures are made at the given size with no pixel data set here.
        return new Texture2D(width, height) { name = name };
    }

    static Sprite MakeSprite(string name, int width = 64, int height = 64)
    {
        // The sprite covers the whole texture with a centred pivot; backgrounds pass 1080 by 1920
        // and other sprites use the 64 by 64 default.
        Sprite sprite = Sprite.Create(MakeTexture(name, width, height), new UnityEngine.Rect(0f, 0f, width, height), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }

    #endregion
}
