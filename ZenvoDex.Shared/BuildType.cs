/*
 * Lists the build variants a queue item can request, with explicit integer values.
 */
namespace ZenvoDex.Shared
{
    #region BuildType
    public enum BuildType
    {
        Client = 0,
        ClientNoAppDev = 1,
        ZenvoDex = 2
    }
    #endregion
}
