// Stand-in for the Unity engine: the base of every engine object, with Unity's fake null after Destroy.
using System;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        string m_Name;
        internal bool m_Destroyed;
        internal bool m_DestroyQueued;

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName() { return m_Name; }
        internal virtual void SetName(string value) { m_Name = value; }

        public static void Destroy(Object obj)
        {
            if (IsNull(obj))
                return;
            EngineLoop.QueueDestroy(obj);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Instantiate(original);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)EngineLoop.FindObjectOfType(typeof(T));
        }

        internal static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.m_Destroyed;
        }

        public static implicit operator bool(Object exists)
        {
            return !IsNull(exists);
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x);
            bool yNull = IsNull(y);
            if (xNull || yNull)
                return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public override bool Equals(object other)
        {
            if (ReferenceEquals(other, null))
                return m_Destroyed;
            Object o = other as Object;
            if (ReferenceEquals(o, null))
                return false;
            return this == o;
        }

        public override int GetHashCode()
        {
            return RuntimeHelpers.GetHashCode(this);
        }

        public override string ToString()
        {
            return (GetName() ?? "") + " (" + GetType().FullName + ")";
        }
    }
}
