// Stand-in for the OneSignal push notification SDK for Unity (its builder API).
// No notification service is reached: the handler is kept, and the host opens a notification
// through OpenNotification.
using UnityEngine;

public class OneSignal
{
    #region Types

    public delegate void NotificationOpened(OSNotificationOpenedResult result);

    public class UnityBuilder
    {
        public string appID;
        public string googleProjectNumber;
        public NotificationOpened notificationOpenedDelegate;

        public UnityBuilder HandleNotificationOpened(NotificationOpened inNotificationOpenedDelegate)
        {
            notificationOpenedDelegate = inNotificationOpenedDelegate;
            return this;
        }

        public void EndInit()
        {
            OneSignal.Init(this);
        }
    }

    #endregion

    #region Fields

    private static UnityBuilder builder;

    #endregion

    #region Public Methods

    public static UnityBuilder StartInit(string appID, string googleProjectNumber = null)
    {
        return new UnityBuilder { appID = appID, googleProjectNumber = googleProjectNumber };
    }

    /// <summary>
    /// Opens a notification as if the user tapped it: calls the handler given at initialisation.
    /// Host side only.
    /// </summary>
    public static void OpenNotification(OSNotificationOpenedResult result)
    {
        if (builder == null || builder.notificationOpenedDelegate == null)
        {
            Debug.Log("OneSignal: notification opened, no handler");
            return;
        }

        Debug.Log(string.Format("OneSignal: notification opened, calling {0}.{1}", builder.notificationOpenedDelegate.Method.DeclaringType.Name, builder.notificationOpenedDelegate.Method.Name));
        builder.notificationOpenedDelegate(result);
    }

    #endregion

    #region Private Methods

    static void Init(UnityBuilder inBuilder)
    {
        builder = inBuilder;
        Debug.Log(string.Format("OneSignal initialised (app id \"{0}\", sender id \"{1}\")", inBuilder.appID, inBuilder.googleProjectNumber));
    }

    #endregion
}
