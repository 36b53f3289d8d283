// Stand-in for the Unity engine: the graphics APIs a device can report.
namespace UnityEngine.Rendering
{
    /// <summary>
    /// Holds only two of Unity's many device types.
    /// </summary>
    public enum GraphicsDeviceType
    {
        OpenGLES2 = 8,
        OpenGLES3 = 11
    }
}
