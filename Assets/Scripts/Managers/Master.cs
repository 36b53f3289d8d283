using System.Collections;
using UnityEngine;

/// <summary>
/// The root of the scene. Holds the data managers (app details, contact details, languages, tile document and tiles),
/// runs the coroutines that are not bound to a menu object and starts the app.
/// </summary>
public class Master : MonoBehaviour
{
    #region Variables

    #region SerializeField - private

    [SerializeField]
    private AppDetails appDetails;
    [SerializeField]
    private ContactDetailsManager contactDetailsManager;
    [SerializeField]
    private LanguageManager languageManager;
    [SerializeField]
    private TileDocumentManager tileDocumentManager;
    [SerializeField]
    private TileManager tileManager;

    #endregion

    private static Master instance;

    #endregion

    #region Get Methods

    public static Master Instance
    {
        get { return instance; }
    }

    public AppDetails AppDetails
    {
        get { return appDetails; }
    }

    public ContactDetailsManager ContactDetailsManager
    {
        get { return contactDetailsManager; }
    }

    public LanguageManager LanguageManager
    {
        get { return languageManager; }
    }

    public TileDocumentManager TileDocumentManager
    {
        get { return tileDocumentManager; }
    }

    public TileManager TileManager
    {
        get { return tileManager; }
    }

    #endregion

    #region MonoBehaviour Messages

    public void Awake()
    {
        // The last Master to wake becomes Instance. All Awakes in the scene run before any Start,
        // so Start code can read it.
        instance = this;
    }

    public void Start()
    {
        // Started from Start so that every manager's Awake has already set its Instance before
        // InitializeApp reads them.
        StartCoroutine(StartApp());
    }

    public void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    #endregion

    /// <summary>
    /// Checks the connection first: every loader reads Settings.LastConnectionSuccessful to choose between the web and the cache,
    /// and only the connection check sets it. Then the app initialization (splash, loading of the data, UI) starts.
    /// </summary>
    IEnumerator StartApp()
    {
        // Waits for the check to finish; the callback stores the result before the next line reads
        // it.
        yield return StartCoroutine(Settings.IsConnected(x =>
        {
            Settings.LastConnectionSuccessful = x;
        }));

        Debug.Log("Connected at start: " + Settings.LastConnectionSuccessful);

        // Needs an AppInitialization manager in the scene; without one Instance is null and this
        // throws.
        Manager<AppInitialization>.Instance.InitializeApp();
    }
}
