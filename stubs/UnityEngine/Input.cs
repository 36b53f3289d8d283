// Stand-in for the Unity engine: Input, fed by the host; keys and touches last for one frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27
    }

    public struct Touch
    {
        Vector2 m_Position;
        TouchPhase m_Phase;

        public Vector2 position
        {
            get { return m_Position; }
            set { m_Position = value; }
        }

        public TouchPhase phase
        {
            get { return m_Phase; }
            set { m_Phase = value; }
        }
    }

    public class Input
    {
        static readonly HashSet<KeyCode> s_KeysDown = new HashSet<KeyCode>();
        static Touch[] s_Touches = new Touch[0];
        static bool s_MouseDown;
        static Vector3 s_MousePosition;

        public static int touchCount
        {
            get { return s_Touches.Length; }
        }

        public static Touch[] touches
        {
            get { return (Touch[])s_Touches.Clone(); }
        }

        public static Touch GetTouch(int index)
        {
            return s_Touches[index];
        }

        public static float GetAxis(string axisName)
        {
            return 0f;
        }

        /// <summary>Settable by the host; lasts until changed.</summary>
        public static DeviceOrientation deviceOrientation { get; set; } = DeviceOrientation.Portrait;

        public static bool multiTouchEnabled { get; set; } = true;

        public static bool GetMouseButton(int button)
        {
            return button == 0 && s_MouseDown;
        }

        public static Vector3 mousePosition
        {
            get { return s_MousePosition; }
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return s_KeysDown.Contains(key);
        }

        #region Host input (stand-in only)

        /// <summary>GetKeyDown(key) is true during the next frame.</summary>
        public static void PressKey(KeyCode key)
        {
            s_KeysDown.Add(key);
        }

        /// <summary>The touches seen during the next frame.</summary>
        public static void SetTouches(params Touch[] touches)
        {
            s_Touches = touches != null ? (Touch[])touches.Clone() : new Touch[0];
        }

        /// <summary>The left mouse button and the pointer position; they last until changed.</summary>
        public static void SetMouse(bool down, Vector3 position)
        {
            s_MouseDown = down;
            s_MousePosition = position;
        }

        /// <summary>Clears the one-frame input; the frame loop calls it at the end of each frame.</summary>
        internal static void EndFrame()
        {
            s_KeysDown.Clear();
            s_Touches = new Touch[0];
        }

        #endregion
    }
}
