using UnityEngine;

/// <summary>
/// Place this script on a gameobject you want to be only visible in debug mode.
/// </summary>
public class ShowDebugElement : MonoBehaviour
{
    public bool ShowThisElement = true;

    /// <summary>
    /// This method runs on Start()
    /// </summary>
    public void Start()
    {
        // Check if we are in a debug build
        if (Debug.isDebugBuild && ShowThisElement)
        {
            // ShowThisElement can only hide; in a non-debug build the object is always deactivated
            // whatever its value.
            this.gameObject.SetActive(true);
        }
        // If the determined we are not in debugmode (using true and false is not the best way)
        else
        {
            // Abuse Unity so that we dont need to place this correctly
            this.gameObject.SetActive(false);
        }
    }
}
