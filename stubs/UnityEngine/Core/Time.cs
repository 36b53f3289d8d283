// Stand-in for the Unity engine: Time, driven by EngineHost's frame loop.
namespace UnityEngine
{
    /// <summary>
    /// Here realtimeSinceStartup counts from this type's static setup, not from player start as in
    /// Unity.
    /// </summary>
    public class Time
    {
        internal static float s_DeltaTime = 1f / 60f;
        internal static float s_Time;
        internal static float s_TimeScale = 1f;
        internal static System.Diagnostics.Stopwatch s_Clock = System.Diagnostics.Stopwatch.StartNew();

        public static float deltaTime { get { return s_DeltaTime; } }

        public static float time { get { return s_Time; } }

        public static float realtimeSinceStartup { get { return (float)s_Clock.Elapsed.TotalSeconds; } }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value; }
        }
    }
}
