// Stand-in for the Unity engine: GameObject, a named node holding a Transform and components.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        int m_Layer;
        string m_Tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            Transform t = new Transform();
            t.m_GameObject = this;
            m_Components.Add(t);
            EngineLoop.RegisterGameObject(this);
        }

        public Transform transform
        {
            get { return (Transform)m_Components[0]; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public int layer
        {
            get { return m_Layer; }
            // The setter stores any int, while Unity rejects a layer outside 0 to 31 with an
            // error.
            set { m_Layer = value; }
        }

        public string tag
        {
            get { return m_Tag; }
            set { m_Tag = value ?? "Untagged"; }
        }

        public bool activeSelf
        {
            get { return m_ActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get { return EngineLoop.IsActiveInHierarchy(this); }
        }

        public void SetActive(bool value)
        {
            if (m_Destroyed || m_ActiveSelf == value)
                return;
            m_ActiveSelf = value;
            EngineLoop.RefreshHierarchy(this);
        }

        public bool CompareTag(string tag)
        {
            // Compares the strings only, so a tag that is not defined simply gives false, while
            // Unity reports an error for an undefined tag.
            return m_Tag == tag;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && c is T t)
                    return t;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c))
                    return c;
            return null;
        }

        public T GetComponentInChildren<T>()
        {
            return FindInChildren<T>(transform);
        }

        static T FindInChildren<T>(Transform t)
        {
            if (!t.gameObject.activeInHierarchy)
                return default(T);
            T found = t.gameObject.GetComponent<T>();
            if (found != null)
                return found;
            foreach (Transform child in t.m_Children)
            {
                found = FindInChildren<T>(child);
                if (found != null)
                    return found;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> result = new List<T>();
            CollectInChildren(transform, includeInactive, result);
            return result.ToArray();
        }

        static void CollectInChildren<T>(Transform t, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy)
                return;
            foreach (Component c in t.gameObject.m_Components)
                if (!c.m_Destroyed && c is T item)
                    result.Add(item);
            foreach (Transform child in t.m_Children)
                CollectInChildren(child, includeInactive, result);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)EngineLoop.AddComponent(this, typeof(T));
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            return EngineLoop.FindGameObjectWithTag(tag);
        }
    }
}
