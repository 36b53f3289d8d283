// Stand-in for the Unity engine: Debug, printing to standard output.
using System;

namespace UnityEngine
{
    public class Debug
    {
        static readonly object s_Lock = new object();

        /// <summary>
        /// Always true here; Unity gives true only in the editor and in development builds.
        /// </summary>
        public static bool isDebugBuild { get { return true; } }

        static void Write(string prefix, object message)
        {
            lock (s_Lock)
                Console.Out.WriteLine(prefix + (message == null ? "Null" : message.ToString()));
        }

        public static void Log(object message) { Write("", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogWarning(object message, Object context) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogError(object message, Object context) { Write("Error: ", message); }
        public static void LogErrorFormat(string format, params object[] args) { Write("Error: ", string.Format(format, args)); }
        public static void LogWarningFormat(string format, params object[] args) { Write("Warning: ", string.Format(format, args)); }

        /// <summary>
        /// Draws nothing, where Unity shows the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
        }

        internal static void LogException(Exception exception)
        {
            System.Text.StringBuilder text = new System.Text.StringBuilder();
            text.Append(exception.GetType().Name).Append(": ").Append(exception.Message);
            foreach (string line in (exception.StackTrace ?? "").Split('\n'))
            {
                string frame = line.TrimEnd('\r');
                if (frame.Length == 0 || frame.Contains("System.Reflection.") || frame.Contains("InvokeStub_") || frame.Contains("UnityEngine.EngineLoop."))
                    continue;
                text.Append(Environment.NewLine).Append(frame);
            }
            Write("Error: ", text.ToString());
        }
    }
}
