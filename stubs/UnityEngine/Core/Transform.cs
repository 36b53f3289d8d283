// Stand-in for the Unity engine: Transform (the hierarchy and placement) and RectTransform.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Local position, rotation and scale are stored, and world values are worked out from them
    /// through the parent chain on each read. Unlike Unity, parent has no setter, so reparenting
    /// goes only through SetParent.
    /// </summary>
    public enum Space
    {
        World = 0,
        Self = 1
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        internal Vector3 m_LocalPosition = Vector3.zero;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;

        internal Transform()
        {
        }

        #region Hierarchy

        public Transform parent
        {
            get { return m_Parent; }
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, m_Parent))
                return;
            if (!ReferenceEquals(parent, null))
            {
                for (Transform t = parent; t != null; t = t.m_Parent)
                    if (ReferenceEquals(t, this))
                    {
                        Debug.LogError("Cannot set the parent of " + name + " to one of its own children.");
                        return;
                    }
            }
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;

            EngineLoop.Reparent(this, parent);

            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
                Vector3 ps = m_Parent != null ? m_Parent.lossyScale : Vector3.one;
                m_LocalScale = Vector3.InverseScale(worldScale, ps);
            }
            EngineLoop.RefreshHierarchy(gameObject);
        }

        public void SetAsLastSibling()
        {
            EngineLoop.SetAsLastSibling(this);
        }

        public IEnumerator GetEnumerator()
        {
            return new Enumerator(this);
        }

        sealed class Enumerator : IEnumerator
        {
            readonly Transform m_Outer;
            int m_Index = -1;

            internal Enumerator(Transform outer) { m_Outer = outer; }

            public object Current { get { return m_Outer.m_Children[m_Index]; } }

            public bool MoveNext()
            {
                return ++m_Index < m_Outer.m_Children.Count;
            }

            public void Reset() { m_Index = -1; }
        }

        #endregion

        #region Placement

        public Vector3 localPosition
        {
            get { return m_LocalPosition; }
            set { m_LocalPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return m_LocalRotation; }
            set { m_LocalRotation = Quaternion.Normalize(value); }
        }

        public Vector3 localScale
        {
            get { return m_LocalScale; }
            set { m_LocalScale = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return m_LocalRotation.eulerAngles; }
            set { m_LocalRotation = Quaternion.Euler(value); }
        }

        public Vector3 position
        {
            get { return m_Parent != null ? m_Parent.TransformPointInternal(m_LocalPosition) : m_LocalPosition; }
            set { m_LocalPosition = m_Parent != null ? m_Parent.InverseTransformPointInternal(value) : value; }
        }

        public Quaternion rotation
        {
            get { return m_Parent != null ? m_Parent.rotation * m_LocalRotation : m_LocalRotation; }
            set { m_LocalRotation = Quaternion.Normalize(m_Parent != null ? Quaternion.Inverse(m_Parent.rotation) * value : value); }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            get { return m_Parent != null ? Vector3.Scale(m_Parent.lossyScale, m_LocalScale) : m_LocalScale; }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
        }

        internal Vector3 TransformPointInternal(Vector3 p)
        {
            Vector3 inParent = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
            return m_Parent != null ? m_Parent.TransformPointInternal(inParent) : inParent;
        }

        internal Vector3 InverseTransformPointInternal(Vector3 p)
        {
            Vector3 inParent = m_Parent != null ? m_Parent.InverseTransformPointInternal(p) : p;
            return Vector3.InverseScale(Quaternion.Inverse(m_LocalRotation) * (inParent - m_LocalPosition), m_LocalScale);
        }

        public void Translate(Vector3 translation)
        {
            position += rotation * translation;
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            localRotation = m_LocalRotation * Quaternion.Euler(new Vector3(xAngle, yAngle, zAngle));
        }

        public void Rotate(Vector3 axis, float angle)
        {
            Rotate(axis, angle, Space.Self);
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            if (relativeTo == Space.Self)
                RotateAroundWorld(rotation * axis, angle);
            else
                RotateAroundWorld(axis, angle);
        }

        void RotateAroundWorld(Vector3 worldAxis, float angle)
        {
            rotation = Quaternion.AngleAxis(angle, worldAxis) * rotation;
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            Vector3 pos = position;
            position = point + q * (pos - point);
            RotateAroundWorld(axis, angle);
        }

        public void LookAt(Transform target)
        {
            if (target == null)
                return;
            Vector3 dir = target.position - position;
            if (dir.magnitude > 1E-06f)
                rotation = Quaternion.LookRotation(dir, Vector3.up);
        }

        #endregion
    }

    public sealed class RectTransform : Transform
    {
        /// <summary>The pivot's place from the anchor point in the parent's rectangle: setting it moves the object.</summary>
        public Vector2 anchoredPosition
        {
            get { return (Vector2)m_LocalPosition - AnchorPoint; }
            set
            {
                Vector2 local = value + AnchorPoint;
                m_LocalPosition = new Vector3(local.x, local.y, m_LocalPosition.z);
            }
        }

        Vector2 AnchorPoint
        {
            get
            {
                RectTransform p = m_Parent as RectTransform;
                Vector2 anchor = new Vector2(Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x), Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y));
                // The parent's size is taken from its sizeDelta. This matches Unity's parent rect
                // size only when the parent's anchors meet at one point; stretched anchors give a
                // different anchor point here.
                return p == null ? Vector2.zero : new Vector2((anchor.x - p.pivot.x) * p.sizeDelta.x, (anchor.y - p.pivot.y) * p.sizeDelta.y);
            }
        }

        public Vector2 sizeDelta { get; set; }
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
    }
}
