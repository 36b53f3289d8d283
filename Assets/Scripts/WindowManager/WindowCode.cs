/*
 * Integer window IDs that are passed as windowID. ConnectionErrorWindow uses ConnectionError so
 * its window can be identified.
 */
using UnityEngine;

public class WindowCode : MonoBehaviour
{
    public static int DiskIOError = 1802;
    public static int DiskGenericWriteError = 1803;
    public static int DiskAccessError = 1804;

    public static int ConnectionError = 503;
    public static int GenericDownloadError = 504;
    public static int CantDownloadContent = 505;

    public static int CacheDeletion = 506;
}
