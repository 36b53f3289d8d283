/*
 * Represents one popup window loaded from the Resources folder WindowPrefabs. Static factories
 * instantiate the default prefab and return the Window found in it. Setters fill in the header
 * color, header and body text, ID and priority, and RegisterWindow hands the window's root to the
 * WindowManager canvas and announces it. Each frame the window passes its measured sizes to
 * ScrollableBodyText so long bodies become scrollable. Buttons are instantiated from prefabs into
 * the button area with click listeners, and closing denounces the window to the manager and
 * destroys its root object.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Windows are UI elements that are instantiated when there
/// is an error.
/// </summary>
public class Window : MonoBehaviour
{
    #region member fields
    /// <summary>
    /// Resource paths are joined as WindowPrefabsRoot/name, so the default window loads
    /// WindowPrefabs/Window.
    /// </summary>
    private const string WindowPrefabsRoot = "WindowPrefabs";
    private const string DefaultWindowPrefabPath = "Window";
    private const string WindowButtonPrefabPath = "Button";

    private int windowID;
    private int windowPriority;
    /// <summary>
    /// Cached in Awake; Update fetches it again if it is still missing.
    /// </summary>
    private RectTransform windowTransform;
    
    [ SerializeField ] private RectTransform windowHeaderTransform;
    [ SerializeField ] private RectTransform bodyTextTransform;
    [ SerializeField ] private Image windowHeaderImage;
    [ SerializeField ] private Text windowHeaderText;
    [ SerializeField ] private Text windowBodyText;
    [ SerializeField ] private ScrollableBodyText scrollableBodyText;
    [ SerializeField ] private RectTransform buttonAreaTransform;
    [ SerializeField ] private HorizontalLayoutGroup buttonHorizontalGroup;
    [ SerializeField ] private Button closeButton;
    #endregion
    #region member properties
    public int WindowPriority
    {
        get { return windowPriority; }
        // Every assignment, including the one in SetWindowInformation, makes the manager
        // reprioritize its windows.
        set
        {
            windowPriority = value;
            WindowManager.Instance.Reprioritize();
        }
    }

    public int WindowID
    {
        get { return windowID; }
    }
#endregion
    public void Awake()
    {
        windowTransform = GetComponent<RectTransform>();
    }

    public void Update()
    {
        if( windowTransform == null )
        {
            windowTransform = GetComponent<RectTransform>();
        }

        // The resize check runs only when all the measured pieces are assigned; a missing button
        // area counts as zero height.
        if( scrollableBodyText != null && windowTransform != null && windowHeaderTransform != null && bodyTextTransform != null )
        {
            float heightOfButtonArea = buttonAreaTransform == null ? 0f : buttonAreaTransform.sizeDelta.y;
            scrollableBodyText.UpdateScrollableText( windowTransform.sizeDelta.y, windowHeaderTransform.sizeDelta.y, bodyTextTransform.sizeDelta.y, heightOfButtonArea );
        }
    }

    /// <summary>
    /// Creates a default window
    /// </summary>
    /// <returns></returns>
    public static Window CreateWindow()
    {
        // The Window may sit below the prefab root, so it is searched for in the children. Null
        // comes back if the object or the component is absent.
        GameObject defaultWindowObject = CreateDefaultWindow();
        if (defaultWindowObject != null)
        {
            Window foundWindow = defaultWindowObject.GetComponentInChildren<Window>();
            if (foundWindow != null)
                return foundWindow;
        }
        return null;
    }

    /// <summary>
    /// Creates a window and sets it's information.
    /// </summary>
    public static Window CreateWindow( Color headerColor, string headerText, string bodyText, int newWindowID = 0, int newWindowPriority = 0 )
    {
        Window window = CreateWindow();
        if( window != null )
        {
            window.SetWindowInformation( headerColor, headerText, bodyText, newWindowID, newWindowPriority );
            return window;
        }

        return null;
    }

    /// <summary>
    /// A null window is ignored. When the window has a parent, that parent goes onto the canvas, so
    /// the whole prefab root moves with the window.
    /// </summary>
    public static void RegisterWindow( Window window )
    {
        if( window == null )
        {
            return;
        }
        WindowManager.Instance.AddToWindowCanvas( window.transform.parent != null ? window.transform.parent.gameObject : window.gameObject );
        WindowManager.Instance.AnnounceWindow( window );
    }

    #region member methods
    protected static GameObject CreateWindowObject( string windowPrefabPath )
    {
        GameObject gameObj = null;
        // An empty path is logged and, like a failed load, ends in null with a second error that
        // names the full path.
        if( !string.IsNullOrEmpty( windowPrefabPath ) )
        {
            GameObject windowPrefab =
                (GameObject)Resources.Load( $"{WindowPrefabsRoot}/{windowPrefabPath}" );
            if( windowPrefab != null )
            {
                gameObj = Instantiate( windowPrefab );
            }
        }
        else
        {
            Debug.LogError("Trying to create a window object with an empty windowPrefabPath");
        }

        if( gameObj == null )
        {
            Debug.LogError(
                "Couldn't create from Resources with prefab path: " +
                $"{WindowPrefabsRoot}/{windowPrefabPath}");
            return null;
        }
        
        return gameObj;
    }

    public void SetWindowInformation( Color headerColor, string headerText, string bodyText, int newWindowID = 0, int newWindowPriority = 0 )
    {
        SetWindowHeaderColor( headerColor );
        SetWindowHeaderText( headerText );
        SetWindowBodyText( bodyText );

        // The ID is stored directly, but the priority goes through the property so the manager is
        // told to reprioritize.
        windowID = newWindowID;
        WindowPriority = newWindowPriority;
    }
    
    private static GameObject CreateDefaultWindow()
    {
        return Instantiate( (GameObject)Resources.Load( $"{WindowPrefabsRoot}/{DefaultWindowPrefabPath}" ) );
    }

    /// <summary>
    /// This overload also sets the button's preferred width and height on its LayoutElement when it
    /// has one. An empty prefabPath falls back to WindowPrefabs/Button, and a missing prefab logs
    /// an error and adds nothing.
    /// </summary>
    public void CreateButton( string prefabPath, int width, int height, string buttonText, params UnityAction[] actions )
    {
        GameObject windowButtonPrefab;

        if( string.IsNullOrEmpty( prefabPath ) )
        {
            windowButtonPrefab = (GameObject)Resources.Load( $"{WindowPrefabsRoot}/{WindowButtonPrefabPath}" );
        }
        else
        {
            windowButtonPrefab = (GameObject)Resources.Load( $"{WindowPrefabsRoot}/{prefabPath}" );
        }

        if( windowButtonPrefab == null )
        {
            Debug.LogError( "Button prefab not found" );
            return;
        }

        GameObject windowButton = Instantiate( windowButtonPrefab );

        Text buttonTextComponent = windowButton.GetComponentInChildren<Text>();
        if( buttonTextComponent != null )
        {
            buttonTextComponent.text = buttonText;
        }

        LayoutElement buttonLayout = windowButton.GetComponent<LayoutElement>();
        if( buttonLayout != null )
        {
            buttonLayout.preferredHeight = height;
            buttonLayout.preferredWidth = width;
        }

        Button windowButtonButtonComponent = windowButton.GetComponent<Button>();
        if( windowButtonButtonComponent != null )
        {
            // Listeners are added in the order given, which is the order a click runs them.
            for( int i = 0; i < actions.Length; i++ )
            {
                windowButtonButtonComponent.onClick.AddListener( actions[ i ] );
            }
        }

        // With worldPositionStays false, the button keeps its prefab's local layout values under
        // the button area instead of its world position.
        windowButton.transform.SetParent( buttonAreaTransform, false );
    }

    /// <summary>
    /// Works like the sized overload, except the button keeps its prefab layout size.
    /// </summary>
    public void CreateButton( string prefabPath, string buttonText, params UnityAction[] actions )
    {
        GameObject windowButtonPrefab;

        if( string.IsNullOrEmpty( prefabPath ) )
        {
            windowButtonPrefab = (GameObject)Resources.Load( $"{WindowPrefabsRoot}/{WindowButtonPrefabPath}" );
        }
        else
        {
            windowButtonPrefab = (GameObject)Resources.Load( $"{WindowPrefabsRoot}/{prefabPath}" );
        }

        if( windowButtonPrefab == null )
        {
            Debug.LogError( "Button prefab not found" );
            return;
        }

        GameObject windowButton = Instantiate( windowButtonPrefab );

        Text buttonTextComponent = windowButton.GetComponentInChildren<Text>();
        if( buttonTextComponent != null )
        {
            buttonTextComponent.text = buttonText;
        }

        Button windowButtonButtonComponent = windowButton.GetComponent<Button>();
        if( windowButtonButtonComponent != null )
        {
            for( int i = 0; i < actions.Length; i++ )
            {
                windowButtonButtonComponent.onClick.AddListener( actions[ i ] );
            }
        }

        windowButton.transform.SetParent( buttonAreaTransform, false );
    }

    /// <summary>
    /// Adds extra listeners to the prefab's close button. It does nothing if that button was
    /// removed or never assigned.
    /// </summary>
    public void AddCloseButtonEvents( params UnityAction[] actions )
    {
        if( closeButton != null )
        {
            for( int i = 0; i < actions.Length; i++ )
            {
                closeButton.onClick.AddListener( actions[ i ] );
            }
        }
    }

    /// <summary>
    /// Gets rid of all created buttons if there are any
    /// </summary>
    public void RemoveButtons()
    {
        // Destroy takes effect at the end of the frame, so the enumerated children stay in place
        // during the loop and are gone only afterwards.
        foreach( Transform childTransform in buttonAreaTransform.transform )
        {
            Destroy( childTransform.gameObject );
        }
    }

    /// <summary>
    /// Removes the close button. Only used if the button is needed later.
    /// </summary>
    public void RemoveCloseButton()
    {
        if( closeButton != null )
        {
            Destroy( closeButton.gameObject );
        }
        else
        {
            Debug.Log( gameObject.name + ": Close Button was already null" );
        }
    }

    public void CloseWindow()
    {
        WindowManager.Instance.DenounceWindow( this );
        // If the window is nested under a root that is not the window canvas itself, that root is
        // destroyed; otherwise the window's own object is destroyed.
        Destroy( transform.parent != WindowManager.WindowCanvasTransform ? transform.parent.gameObject : gameObject );
    }

    public void SetWindowHeaderText( string headerText )
    {
        // The object is renamed after the header, so windows can be told apart in the hierarchy
        // and in the close-button log.
        gameObject.name = headerText;
        windowHeaderText.text = headerText;
    }

    public void SetWindowHeaderColor( Color headerColor )
    {
        windowHeaderImage.color = headerColor;
    }

    public void SetWindowBodyText( string bodyText )
	{
		windowBodyText.text = bodyText;
	}
    #endregion
}
