using UnityEngine;
using UnityEngine.Rendering;


/// <summary>
/// Simple class to store whether the device uses GLES3 or not.
/// </summary>
public class GLES3Support: MonoBehaviour
{
    /// <summary>
    /// Stays false until a GLES3Support component's Start has run, so any read before that reports
    /// no GLES3.
    /// </summary>
    private static bool supportsGLES3 = false;

    // Use this for initialization
    void Start()
    {
        SupportsGLES3 = SystemInfo.graphicsDeviceType == GraphicsDeviceType.OpenGLES3;
    }

    
    /// <summary>
    /// Checks if the phone supports graphics device type GLES3.
    /// </summary>
    public static bool SupportsGLES3
    {
        get { return supportsGLES3; }
        private set { supportsGLES3 = value; }
    }
}
