// Stand-in for the Unity engine: the screen, whose size, density and orientation the host sets.
namespace UnityEngine
{
    public enum ScreenOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5,
        Landscape = 3
    }

    public enum DeviceOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        FaceUp = 5,
        FaceDown = 6
    }

    /// <summary>
    /// Unlike Unity, where width, height and dpi are read-only, the host sets them here.
    /// </summary>
    public sealed class Screen
    {
        static ScreenOrientation s_Orientation = ScreenOrientation.Portrait;

        /// <summary>Settable by the host.</summary>
        public static int width { get; set; } = 1080;

        /// <summary>Settable by the host.</summary>
        public static int height { get; set; } = 1920;

        /// <summary>Settable by the host.</summary>
        public static float dpi { get; set; } = 440f;

        /// <summary>Setting a portrait or landscape value turns the screen's width and height to match.</summary>
        public static ScreenOrientation orientation
        {
            get { return s_Orientation; }
            set
            {
                s_Orientation = value;
                bool portrait = value == ScreenOrientation.Portrait || value == ScreenOrientation.PortraitUpsideDown;
                bool landscape = value == ScreenOrientation.LandscapeLeft || value == ScreenOrientation.LandscapeRight;
                if ((portrait && width > height) || (landscape && height > width))
                {
                    int w = width;
                    width = height;
                    height = w;
                }
            }
        }
    }

    public sealed class SystemInfo
    {
        /// <summary>Settable by the host, in megabytes.</summary>
        public static int systemMemorySize { get; set; } = 4096;

        /// <summary>Settable by the host, in megabytes.</summary>
        public static int graphicsMemorySize { get; set; } = 1024;

        /// <summary>Settable by the host.</summary>
        public static bool supportsGyroscope { get; set; } = true;

        /// <summary>Settable by the host.</summary>
        public static Rendering.GraphicsDeviceType graphicsDeviceType { get; set; } = Rendering.GraphicsDeviceType.OpenGLES3;
    }
}
