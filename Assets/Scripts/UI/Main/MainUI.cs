/*
 * Runs the main portrait menu canvas. InitializeUI hooks the swipe events, parks the side windows
 * off-screen to the right, raises OnUIInitialization and re-parks the windows whenever UIScaler
 * rescales. Each frame, Update routes the Escape key through a priority chain. It also compares
 * device and screen orientation to launch the first VR content tile or to start and stop the
 * object browser. PanoramaMode, ObjectBrowserMode and MenuMode switch the canvas and panorama
 * renderers and force the screen orientation. BlockedSwitch stays set after an automatic VR launch
 * until the device is turned to landscape.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ZenvoDex.Analytics;
using UnityEngine.UI;

public class MainUI : Manager<MainUI>
{    
	[SerializeField]
	private RectTransform mainUICanvasTransform;

	[SerializeField]
	private Text objectWindowText;

	private Swiping.SwipeDetection swipeDetection;

	public GameObject PanoramaRenderersParent;

	private ObjectBrowser objectBrowser;

	private SplashManager splashManager;

	private MenuStates menuStates;

	public MainUI()
	{
		BlockedSwitch = false;
	}

	/// <summary>
	/// Components that start later read this flag instead of waiting for OnUIInitialization,
	/// because the event fires only once.
	/// </summary>
	public static bool MainUIInitialized;

	public delegate void InitializedUI();
	public static event InitializedUI OnUIInitialization;

	public override void InitializeOnAwake() {}

	const float QUIT_DELAY = 0.5f;

	#region Settings Menu
	public GameObject Menu_Client;
	public GameObject Menu_Client_AppDev;
	public GameObject Menu_Client_Reseller;
	public GameObject Menu_Client_Contact;
	public GameObject Menu_ZenvoDex;

	[SerializeField]
	private List<RectTransform> sideList = new List<RectTransform>(); 

	#endregion // Settings Menu

	public void Start()
	{
		// Update reads these cached references on every frame, so they must be assigned here
		// before it runs.
		objectBrowser = ObjectBrowser.Instance;
		splashManager = SplashManager.Instance;
		menuStates = MenuStates.Instance;

		// wacht tot het renderen klaar is.
		StartCoroutine(NavDrawer.Instance.SetRectTransformValues());
	}

	public void InitializeUI()
	{
		objectWindowText.text = Application.productName;

		// Initiate swipe detection
		swipeDetection = new Swiping.SwipeDetection(this);
		// These are static events, so each call to InitializeUI adds another pair of handlers.
		Swiping.SwipeDetection.SwipeLeft += new Swiping.SwipeDetection.OnSwipeHandler(OnSwipeLeft);
		Swiping.SwipeDetection.SwipeRight += new Swiping.SwipeDetection.OnSwipeHandler(OnSwipeRight);
		swipeDetection.Start();

		StartCoroutine(InitializeSideWindows());

		// The flag is set before the event is raised, so a handler that checks MainUIInitialized
		// already sees true.
		MainUIInitialized = true;

		if (OnUIInitialization != null)
			OnUIInitialization();

		// Subscribe to UI Rescaling
		UIScaler.OnUIRescaling += ReInitializeSideWindows;
	}

	IEnumerator InitializeSideWindows()
	{
		// Waits one frame, so CanvasSize is read a frame after InitializeUI rather than during the
		// call.
		yield return null;

		foreach (RectTransform window in sideList)
		{
			if (window != null)
				window.anchoredPosition = new Vector2(CanvasSize.x, 0);
			else
				Debug.LogError("Window is null in side list of MainUI");
		}
	}

	void ReInitializeSideWindows()
	{
		if (Debug.isDebugBuild)
			Debug.Log("Re-initializing side windows");

		foreach (RectTransform window in sideList)
		{
			// Uses the size that UIScaler stored when it raised the rescaling event, not the
			// current CanvasSize.
			if (window != null)
				window.anchoredPosition = new Vector2(UIScaler.Instance.ScreenSizePortrait.x, 0);
			else
				Debug.LogError("Window is null in side list of MainUI");
		}
	}

	public void Update()
	{
		// On Android, KeyCode.Escape is the back button.
		if(Application.platform == RuntimePlatform.Android || Application.isEditor)
		{
			if(Input.GetKeyDown(KeyCode.Escape))
			{
                if(Debug.isDebugBuild || Application.isEditor)
				    Debug.Log("Escape on orientation " + Screen.orientation + ". Object browser: " + objectBrowser.IsBrowserActive + ". Menustate: " + menuStates.CurrentState.State);

                // The first matching branch wins: close the tutorial, ignore the key in landscape
                // while browsing, return to the menu from a landscape panorama, close the VR image
                // side window, close the drawer, or else quit.
                if (TutorialManager.Instance.IsTutorialActive)
                    TutorialManager.Instance.CloseTutorial();               
				else if((Screen.orientation == ScreenOrientation.LandscapeLeft && objectBrowser.IsBrowserActive))
				{
					// ignore
				}
				else if((Screen.orientation == ScreenOrientation.LandscapeLeft && !objectBrowser.IsBrowserActive) || (Application.isEditor && PanoramaManager.Instance.CurrentTile != null))
				{
					PanoramaManager.Instance.ReturnToMenu();
				}
                else if (menuStates.CurrentState.State == MenuStates.State.VRImageView)
                {
                    OnSwipeRight();
                }
				else if(NavDrawer.Instance.isOpen)
				{
					NavDrawer.Instance.ToggleDrawer();
				}
				else
				{
					// The quit is reported first, and QuitApplication then waits QUIT_DELAY (0.5
					// s) before closing the app.
					AnalyticsManager.Instance.UserQuit();

					StartCoroutine(QuitApplication());
				}
			}
		}	

		// Launches the VR tile when the device is held in portrait in VR image view. BlockedSwitch
		// stops it from relaunching every frame until the else-if branch sees the device in
		// LandscapeLeft and clears the flag.
		if(menuStates.CurrentState.State == MenuStates.State.VRImageView &&
			Input.deviceOrientation == DeviceOrientation.Portrait && 
			Screen.orientation == ScreenOrientation.Portrait && 
			!this.BlockedSwitch && !PanoramaManager.Instance.IsLoadingContent  && 
			!NavDrawer.Instance.isOpen && !objectBrowser.IsBrowserActive && !menuStates.IsAnimating && !WindowManager.Instance.HasWindowsOpen)
		{
			BlockedSwitch = true;

			VRContentTile tile = Master.Instance.TileManager.GetFirstVRContentTile() as VRContentTile;
			tile.ExecuteTile();
		}
		else if(menuStates.CurrentState.State == MenuStates.State.VRImageView &&
				Input.deviceOrientation == DeviceOrientation.LandscapeLeft && 
				Screen.orientation == ScreenOrientation.Portrait && 
				this.BlockedSwitch && !PanoramaManager.Instance.IsLoadingContent && 
				!NavDrawer.Instance.isOpen && !objectBrowser.IsBrowserActive && !menuStates.IsAnimating)
		{
			BlockedSwitch = false;
		}

		// not supporting gyro or tablet? then ignore all the following code
        if (!Settings.SupportsGyroscope || Settings.IsTablet)
            return;

        if (menuStates.CurrentState.State == MenuStates.State.ObjectView &&
            Input.deviceOrientation == DeviceOrientation.Portrait &&
            Screen.orientation == ScreenOrientation.Portrait &&
            !TutorialManager.Instance.IsTutorialActive &&
            !NavDrawer.Instance.isOpen &&
            !objectBrowser.IsBrowserActive &&
            !menuStates.IsAnimating &&
            SplashManager.Instance.IsSplashDone)
        {
            objectBrowser.StartObjectBrowser();
        }
        else if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft &&
            objectBrowser.IsBrowserActive &&
            !objectBrowser.IsTileActivated)
        {
            objectBrowser.StopObjectBrowser();
        }        
	}

	IEnumerator QuitApplication()
	{
		yield return new WaitForSeconds(QUIT_DELAY);
		Application.Quit();
	}

	/// <summary>
	/// ContextMenu entries let these methods be run from the component's Inspector menu in the
	/// editor.
	/// </summary>
	[ContextMenu("VRImageTileHorizontal")]
	void ActivateHorizontalVRImageTile()
	{
		Tile tile = Master.Instance.TileManager.GetFirstVRContentTile();
		tile.ExecuteTile();
	}

	[ContextMenu("SwipeLeft")]
	void OnSwipeLeft()
	{
		// Portrait swipe directions are inverted, so logic is inverted as well
		if(Screen.orientation == ScreenOrientation.LandscapeLeft || TutorialManager.Instance.IsTutorialActive || menuStates.IsAnimating)
			return;
			
		if(Debug.isDebugBuild)
			Debug.Log("Swiping left");

		// only if the nav drawer is open
		if(NavDrawer.Instance.isOpen)
			NavDrawer.Instance.ToggleDrawer();
	}

	[ContextMenu("SwipeRight")]
	void OnSwipeRight()
	{
		// Portrait swipe directions are inverted, so logic is inverted as well
		if(Screen.orientation == ScreenOrientation.LandscapeLeft || TutorialManager.Instance.IsTutorialActive || menuStates.IsAnimating)
			return;
		
		if(Debug.isDebugBuild)
			Debug.Log("Swiping right");

		// open nav drawer?
		if(!NavDrawer.Instance.isOpen && menuStates.CurrentState.State != MenuStates.State.VRImageView)
        {
            NavDrawer.Instance.ToggleDrawer();
        }
		// close side window?
		else if(menuStates.CurrentState.State == MenuStates.State.VRImageView)
		{
			menuStates.CloseSideWindow(menuStates.CurrentState);
		}
	}

	public RectTransform UICanvas
	{
		get { return mainUICanvasTransform; }
	}

	public Vector2 CanvasSize
	{
		get { return mainUICanvasTransform.sizeDelta; }
	}

	/// <summary>
	/// Works with SetAllWindowsActive and ResetState: capture the state, force everything on, then
	/// restore it. The list follows the order of the canvas's direct children.
	/// </summary>
	public List<bool> GetCurrentActiveStates()
	{
		List<bool> currentStates = new List<bool>();

		foreach (Transform child in mainUICanvasTransform)
			currentStates.Add(child.gameObject.activeSelf);
		
		return currentStates;
	}

	public void SetAllWindowsActive()
	{
		foreach (Transform child in mainUICanvasTransform)
			child.gameObject.SetActive(true);
	}

	/// <summary>
	/// Matches entries by child index, so the list must come from GetCurrentActiveStates with the
	/// same children in the same order.
	/// </summary>
	public void ResetState(List<bool> oldStateList)
	{
		int i = 0;
		foreach (Transform child in mainUICanvasTransform)
		{
			child.gameObject.SetActive(oldStateList[i]);
			++i;
		}
	}


	public bool BlockedSwitch { get; set; }

	/// <summary>
	/// The only yield is the early exit, so when it does not exit, the whole body runs on the
	/// coroutine's first step.
	/// </summary>
	public IEnumerator PanoramaMode()
	{
        if(PanoramaManager.Instance.PanoramaUI.gameObject.activeInHierarchy)
            yield break;

        VRLoadingScreenManager.Instance.SetVRRendererUICamera();

		// Multi-touch is on for panorama viewing; MenuMode turns it off again.
		Input.multiTouchEnabled = true;

		// Set panorama renderers active
		PanoramaRenderersParent.SetActive(true);

		Screen.orientation = ScreenOrientation.LandscapeLeft;
	}

	public void ObjectBrowserMode()
	{
		// Set panorama UI inactive
		PanoramaManager.Instance.PanoramaUI.gameObject.SetActive(false);
        VRLoadingScreenManager.Instance.SetObjectBrowserUICamera();

		// Reset MainUI (all children off)
		UICanvas.gameObject.SetActive(false);

		if(PanoramaRenderersParent != null)
			PanoramaRenderersParent.SetActive(false);

		Screen.orientation = ScreenOrientation.LandscapeLeft;
	}

	public void MenuMode()
	{
		Input.multiTouchEnabled = false;

		// Set panorama UI inactive
		PanoramaManager.Instance.PanoramaUI.gameObject.SetActive(false);

		if(PanoramaRenderersParent != null)
			PanoramaRenderersParent.SetActive(false);
	
		Screen.orientation = ScreenOrientation.Portrait;
        StartCoroutine(MakeSurePortraitMode());
    }

    /// <summary>
    /// Reassigns Portrait at the end of each frame until Screen.orientation reports it. There is no
    /// retry limit.
    /// </summary>
    IEnumerator MakeSurePortraitMode()
    {
       while(Screen.orientation != ScreenOrientation.Portrait)
        {
            Screen.orientation = ScreenOrientation.Portrait;
            yield return new WaitForEndOfFrame();
        }
    }

    public void ActivateCanvas(bool val)
    {
        UICanvas.gameObject.SetActive(val);
    }
}
