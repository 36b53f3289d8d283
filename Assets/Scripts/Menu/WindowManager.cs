using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// This class manages the windows within the scene, it will ensure only one window is open at a time.
/// This class will also destroy a window if its generated from the Window Generator, otherwise it 
/// is assumed that the window is a window always in the scene and will only deactivate the Window.
/// It's the responsibility of the window class to tell the manager it has been created and destroyed.
/// Without doing so, the manager can be left in a broken state.
/// </summary>
public class WindowManager : MonoBehaviour
{
    List<Window> windowList = new List<Window>();

    private int uniqueID = -1;

    private static WindowManager windowManager;

    [SerializeField]
    private Transform windowCanvasTransform;

    public void Awake()
    {
        //Make this instance a singleton
        if (windowManager == null)
        {
            windowManager = this;
        }
        else if (windowManager != this)
        {
            // Destroy(this) removes only this component, not its GameObject, and the rest of Awake
            // still runs on the duplicate.
            Destroy(this);
        }

        if (windowCanvasTransform != null)
        {
            return;
        }

        // Throws a NullReferenceException if no GameObject carries the WindowCanvas tag.
        GameObject windowCanvasGO = GameObject.FindGameObjectWithTag("WindowCanvas");
        windowCanvasTransform = windowCanvasGO.transform;
    }

    public static Transform WindowCanvasTransform
    {
        get
        {
            // Unlike Instance, this neither searches nor creates, so it needs a manager whose
            // Awake has already run.
            return windowManager.windowCanvasTransform;
        }
    }

    public void AnnounceWindow(Window newWindow)
    {
        // Ignore if the new window is null or already exists in the list
        if(newWindow == null || windowList.Contains(newWindow))
        {
            return;
        }

        // If the window ID is not default
        if(newWindow.WindowID != 0)
        {
            // Check the list for exisiting windows containing with same ID
            if(windowList.Any(x => x.WindowID == newWindow.WindowID))
            {
                // ID 0 is the default and may be shared. Any other ID must be unique, and a window
                // repeating one is destroyed instead of added.
                Debug.LogError("Window with the same ID already Exists.");
                ForceDestroyWindow(newWindow);
                return;
            }
        }


        windowList.Add(newWindow);

        Reprioritize();
    }

    /// <summary>
    /// Orders the window based on priority and disables all window that
    /// aren't apart of that priority level.
    /// </summary>
    [ContextMenu("Reprioritize")]
    public void Reprioritize()
    {
        if(windowList.Count == 0)
        {
            return;
        }

        // OrderByDescending is stable, so among equal priorities the earliest announced window
        // comes first and stays active.
        windowList = windowList.OrderByDescending(x => x.WindowPriority).ToList();

        foreach (Window window in windowList)
        {
            window.gameObject.SetActive(false);
        }

        // Every window is switched off first so that only the highest-priority one ends up active.
        windowList.First().gameObject.SetActive(true);
    }

    public void DenounceWindow(Window removeWindow)
    {
        if (windowList.Remove(removeWindow))
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("Denounced the window");
            }
        }
        else
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogError("Window to be removed not found");
            }
        }

        // Runs even when nothing was removed, and brings up the next window once the top one is
        // gone.
        Reprioritize();
    }

    public void AddToWindowCanvas(GameObject window)
    {
        // worldPositionStays false keeps the window's local position, rotation and scale relative
        // to the canvas.
        window.transform.SetParent(windowCanvasTransform, false);
    }

    /// <summary>
    /// This will close every window there exsists (includes non-initiated windows)
    /// </summary>
    [ContextMenu("Close All Windows")]
    public void CloseAllWindows()
    {
        foreach (Window window in windowList)
        {
            window.CloseWindow();
        }
    }

    public static WindowManager Instance
    {
        get
        {
            //If singleton is already assigned, return it
            if (windowManager != null)
            {
                return windowManager;
            }

            //If singleton exsits but was not assigned in time (awake function has not run)
            windowManager = FindObjectOfType<WindowManager>();
            // FindObjectOfType only finds an active manager. If there is none, a new GameObject is
            // created to hold one.
            if (windowManager != null)
            {
                return windowManager;
            }

            //Else spawn a instance of it
            windowManager = CreateWindowManager();

            return windowManager;
        }
    }

    /// <summary>
    /// This method returns the WindowCanvas's height.
    /// </summary>
    /// <value>The WindowCanvasHeight.</value>
    public float WindowCanvasHeight
    {
        get
        {
            // sizeDelta.y equals the height only while the canvas anchors don't stretch
            // vertically.
            return this.windowCanvasTransform.GetComponent<RectTransform>().sizeDelta.y;
        }
    }

    private static WindowManager CreateWindowManager()
    {
        GameObject wm = new GameObject("WindowManager");
        return wm.AddComponent<WindowManager>();
    }

    /// <summary>
    /// Destroys the parent GO of the window unless its parent is the window canvas,
    /// otherwise it'll destroy its own GO. Used when the window creation has failed.
    /// </summary>
    /// <param name="window">Window.</param>
    private void ForceDestroyWindow(Window window)
    {
        Destroy(window.transform.parent != WindowCanvasTransform ? window.transform.parent.gameObject : window.gameObject);
    }

    public int GenerateUniqueWindowID()
    {
        // The first call returns -2, then -3 and so on, so generated IDs are always negative and
        // never equal the default 0.
        this.uniqueID--;
        return this.uniqueID;
    }

    public bool HasWindowsOpen
    {
        get
        {
            return windowList.Count > 0;
        }
    }
}
