// Stand-in for the Android display metrics helper (DisplayMetrics.xdpi/ydpi through JNI).
// Both return the host's screen DPI.
using UnityEngine;

public class DisplayMetricsAndroid
{
    public static float XDPI
    {
        get { return Screen.dpi; }
    }

    public static float YDPI
    {
        get { return Screen.dpi; }
    }
}
