/*
 * Drives app startup through an Animator state machine. InitializeOnAwake caches the Animator and
 * hashes the parameter names into static ints, which are passed to SetBool and SetTrigger.
 * InitializeApp sets the boot flag and fires Start Initializing. The animator's state behaviours
 * then call back, first running InitializeUI, which fires InitializedUI, and later
 * FinishedInitializing, which either opens the first content tile or starts the tutorial.
 */
using UnityEngine;
using System.Collections;

using PrivaNia.Downloads;

[RequireComponent(typeof(Animator))]
public class AppInitialization : Manager<AppInitialization> {

	[HideInInspector]
	public Animator AppInitAnimator;

	/// <summary>
	/// These hashes stay 0 until InitializeOnAwake runs, so any animator call that uses them must
	/// come after it.
	/// </summary>
	public static int StartInitializingIndex;
	public static int InitializedUIIndex;

	public static int ZenvoDexMovieSplashBoolIndex;
	public static int PrepackagedVideoSplashIndex;
	public static int IsMovieSplashCachedIndex;
	public static int IsImageSplashCachedIndex;
	public static int DoneSplashIndex;

	public static int LoadedAppDetailsIndex;
	public static int LoadedLanguageIndex;
	public static int LoadedContactDetailsIndex;
	public static int LoadedTiledocumentIndex;
	public static int BootToFirstContentIndex;

   public override void InitializeOnAwake()
   {
		this.AppInitAnimator = this.GetComponent<Animator>();

		AppInitialization.StartInitializingIndex = Animator.StringToHash("Start Initializing");
		AppInitialization.InitializedUIIndex = Animator.StringToHash("InitializedUI");

		AppInitialization.ZenvoDexMovieSplashBoolIndex = Animator.StringToHash("ZenvoDex Movie Splash");
		AppInitialization.PrepackagedVideoSplashIndex = Animator.StringToHash("PrepackagedVideoSplash");
		AppInitialization.IsMovieSplashCachedIndex = Animator.StringToHash("IsMovieSplashCached");
		AppInitialization.IsImageSplashCachedIndex = Animator.StringToHash("IsImageSplashCached");
		AppInitialization.DoneSplashIndex = Animator.StringToHash("Done Splash");

		AppInitialization.LoadedAppDetailsIndex = Animator.StringToHash("Loaded App Details");
		AppInitialization.LoadedLanguageIndex = Animator.StringToHash("Loaded Language");
		AppInitialization.LoadedContactDetailsIndex = Animator.StringToHash("Loaded Contact Details");
		AppInitialization.LoadedTiledocumentIndex = Animator.StringToHash("Loaded Tile Document");
		AppInitialization.BootToFirstContentIndex = Animator.StringToHash("Boot To First Content");
   }

	public void InitializeApp() {
		//When this function gets called all the variables are set correctly from the settings file.
        Settings.PersistentDataPath = Application.persistentDataPath;

		// GetString returns an empty string when the key is missing, so a first run also clears
		// the cached XML files, just like a stored version that differs from Application.version.
		// The current version is then saved so the clearing happens once per version.
		if(PlayerPrefs.GetString("ApplicationVersion") == string.Empty || PlayerPrefs.GetString("ApplicationVersion") != Application.version) {
			Debug.Log("Application version mismatch in PlayerPrefs. Clearing old cache.");
			Manager<Cache>.Instance.ClearXMLFiles();
			PlayerPrefs.SetString("ApplicationVersion", Application.version);
			PlayerPrefs.Save();
		}

		this.AppInitAnimator.SetBool(AppInitialization.BootToFirstContentIndex, Manager<Settings>.Instance.BootToFirstContent);

		this.AppInitAnimator.SetTrigger(AppInitialization.StartInitializingIndex);
	}

	public void FinishedInitializing() {
		if(Manager<Settings>.Instance.BootToFirstContent) {
			// ObjectTileList[0] is the starting point, so an empty list throws here.
			Tile firstTile = Master.Instance.TileManager.GetFirstVRContentTile(Master.Instance.TileManager.ObjectTileList[0]);
			firstTile.ExecuteTile();

			Manager<LoadingScreen>.Instance.SetAppInitLoadingScreen(false);
		} else if(!PlayerPrefs.HasKey("DoneTutorial") && !Settings.IsTablet) {
            Manager<LoadingScreen>.Instance.SetAppInitLoadingScreen(false);
            Manager<TutorialManager>.Instance.StartTutorial();
        }
	}

	public IEnumerator InitializeUI() {
		//Start the forged UIScaler
		this.StartCoroutine(Manager<UIScaler>.Instance.Initialize());
		yield return new WaitForEndOfFrame();
		
		//Initialize the UI stuff (Set the globes at the right spot).
		Manager<MainUI>.Instance.InitializeUI();
		Manager<MainUI>.Instance.MenuMode();	//Start in menumode.
		

		this.AppInitAnimator.SetTrigger(AppInitialization.InitializedUIIndex);
	}
}
