using UnityEngine;

public class PushNotificationManager : MonoBehaviour
{
    public bool UsePushNotifications;
    public string AppID = string.Empty;
    public string SenderID = string.Empty;

    // Use this for initialization
    void Start()
    {
        // When off, OneSignal is never initialised and no open handler is registered.
        if (!UsePushNotifications)
        {
            return;
        }

        Debug.Log ("Initializing PushNotifications");

        OneSignal.StartInit(AppID, SenderID)
            .HandleNotificationOpened(HandleNotification)
            .EndInit();
		
    }

    /// <summary>
    /// Opened notifications arrive here but trigger nothing.
    /// </summary>
    void HandleNotification(OSNotificationOpenedResult result)
    {
        // If needed use this Notification for a specific content
    }
}
