// Stand-in for OneSignal's OSNotificationOpenedResult: the app's handler reads none of its members.
public class OSNotificationOpenedResult
{
}
