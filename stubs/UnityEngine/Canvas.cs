// Stand-in for the Unity engine: canvases and their per-object render state, as data holders.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        Camera m_WorldCamera;

        public Camera worldCamera
        {
            get { return m_WorldCamera; }
            set { m_WorldCamera = value; }
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        float m_Alpha = 1f;
        bool m_Interactable = true;
        bool m_BlocksRaycasts = true;

        public float alpha
        {
            get { return m_Alpha; }
            set { m_Alpha = Mathf.Clamp01(value); }
        }

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public bool blocksRaycasts
        {
            get { return m_BlocksRaycasts; }
            set { m_BlocksRaycasts = value; }
        }
    }

    public sealed class CanvasRenderer : Component
    {
        float m_Alpha = 1f;

        public float GetAlpha()
        {
            return m_Alpha;
        }

        public void SetAlpha(float alpha)
        {
            m_Alpha = alpha;
        }
    }

    /// <summary>Lays text out without limits: every character is visible.</summary>
    public sealed class TextGenerator
    {
        readonly System.Func<string> m_Text;

        internal TextGenerator(System.Func<string> text)
        {
            m_Text = text;
        }

        public int characterCountVisible
        {
            get { return m_Text().Length; }
        }
    }

    public sealed class RectTransformUtility
    {
        /// <summary>
        /// The point on the rectangle's plane under a screen point, in the rectangle's local space:
        /// the camera's ray through the point (or, without a camera, a straight ray into the screen).
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Ray ray = cam != null
                ? cam.ScreenPointToRay(screenPoint)
                : new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward);
            Vector3 normal = rect.rotation * new Vector3(0f, 0f, -1f);
            float denominator = Vector3.Dot(ray.direction, normal);
            if (Mathf.Abs(denominator) < 1e-6f)
                return false;
            float distance = Vector3.Dot(rect.position - ray.origin, normal) / denominator;
            if (distance < 0f)
                return false;
            Vector3 world = ray.origin + ray.direction * distance;
            localPoint = rect.InverseTransformPointInternal(world);
            return true;
        }
    }
}
