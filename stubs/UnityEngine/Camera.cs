// Stand-in for the Unity engine: a perspective camera whose projection is computed from its transform and fieldOfView.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        float m_FieldOfView = 60f;
        float m_NearClipPlane = 0.3f;
        float m_FarClipPlane = 1000f;
        /// <summary>
        /// Stored only: the projection methods below are always perspective, while Unity switches
        /// to orthographic projection when its orthographic flag is set.
        /// </summary>
        float m_OrthographicSize = 5f;
        Rect m_Rect = new Rect(0f, 0f, 1f, 1f);

        /// <summary>The enabled camera tagged "MainCamera", else the first enabled camera.</summary>
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (GameObject root in EngineHost.RootObjects)
                {
                    if (root == null)
                        continue;
                    foreach (Camera camera in root.GetComponentsInChildren<Camera>())
                    {
                        if (!camera.enabled)
                            continue;
                        if (camera.CompareTag("MainCamera"))
                            return camera;
                        if (first == null)
                            first = camera;
                    }
                }
                // Unity gives null when no enabled camera carries the MainCamera tag; this stub
                // falls back to the first enabled camera it finds.
                return first;
            }
        }

        public float fieldOfView
        {
            get { return m_FieldOfView; }
            set { m_FieldOfView = value; }
        }

        public float farClipPlane
        {
            get { return m_FarClipPlane; }
            set { m_FarClipPlane = value; }
        }

        public float orthographicSize
        {
            get { return m_OrthographicSize; }
            set { m_OrthographicSize = value; }
        }

        /// <summary>The viewport in normalized screen coordinates.</summary>
        public Rect rect
        {
            get { return m_Rect; }
            set { m_Rect = value; }
        }

        /// <summary>The viewport in pixels: rect scaled by the screen size.</summary>
        public Rect pixelRect
        {
            get
            {
                float w = Screen.width, h = Screen.height;
                return new Rect(m_Rect.x * w, m_Rect.y * h, m_Rect.width * w, m_Rect.height * h);
            }
            set
            {
                float w = Mathf.Max(1f, Screen.width), h = Mathf.Max(1f, Screen.height);
                m_Rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
            }
        }

        float Aspect
        {
            get
            {
                Rect p = pixelRect;
                return p.height > 0f ? p.width / p.height : 1f;
            }
        }

        float TanHalfFov
        {
            get { return Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad); }
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
            float depth = local.z;
            float divisor = Mathf.Abs(depth) > 1e-6f ? depth : 1e-6f;
            float ndcX = local.x / (divisor * TanHalfFov * Aspect);
            float ndcY = local.y / (divisor * TanHalfFov);
            Rect p = pixelRect;
            return new Vector3(p.x + (ndcX + 1f) * 0.5f * p.width, p.y + (ndcY + 1f) * 0.5f * p.height, depth);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Rect p = pixelRect;
            float vx = p.width > 0f ? (position.x - p.x) / p.width : 0.5f;
            float vy = p.height > 0f ? (position.y - p.y) / p.height : 0.5f;
            return ViewportPointToRay(new Vector3(vx, vy, 0f));
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            Transform t = transform;
            Vector3 local = new Vector3((position.x * 2f - 1f) * TanHalfFov * Aspect, (position.y * 2f - 1f) * TanHalfFov, 1f);
            Quaternion rotation = t.rotation;
            Vector3 origin = t.position + rotation * (local * m_NearClipPlane);
            return new Ray(origin, (rotation * local).normalized);
        }
    }
}
