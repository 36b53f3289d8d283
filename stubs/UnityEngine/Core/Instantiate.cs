// Stand-in for the Unity engine: Object.Instantiate, a deep copy of a GameObject hierarchy with its references remapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal sealed class Cloner
    {
        sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public new bool Equals(object a, object b) { return ReferenceEquals(a, b); }
            public int GetHashCode(object o) { return RuntimeHelpers.GetHashCode(o); }
        }

        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        static readonly FieldInfo s_EnabledField = typeof(Behaviour).GetField("m_Enabled", BindingFlags.Instance | BindingFlags.NonPublic);
        static readonly FieldInfo s_ColliderEnabledField = typeof(Collider).GetField("m_Enabled", BindingFlags.Instance | BindingFlags.NonPublic);

        readonly Dictionary<object, object> m_Map = new Dictionary<object, object>(new ReferenceComparer());

        internal static Object Instantiate(Object original)
        {
            if (Object.IsNull(original))
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                Object copy = (Object)CloneShallow(original);
                copy.m_Destroyed = false;
                copy.m_DestroyQueued = false;
                copy.name = original.name + "(Clone)";
                return copy;
            }

            Cloner cloner = new Cloner();
            GameObject root = cloner.CloneHierarchy(sourceGo);
            root.name = sourceGo.name + "(Clone)";

            Transform src = sourceGo.transform;
            Transform dst = root.transform;
            if (src.m_Parent != null)
            {
                dst.m_LocalPosition = src.position;
                dst.m_LocalRotation = src.rotation;
                dst.m_LocalScale = src.lossyScale;
            }

            root.m_ActiveSelf = sourceGo.m_ActiveSelf;
            EngineLoop.RefreshHierarchy(root);
            return (Object)cloner.m_Map[original];
        }

        static object CloneShallow(object o)
        {
            MethodInfo memberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
            return memberwise.Invoke(o, null);
        }

        GameObject CloneHierarchy(GameObject sourceRoot)
        {
            // build the objects and components first, inactive, then copy fields once every clone exists
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CreateCopy(sourceRoot, null, pairs);
            foreach (KeyValuePair<Component, Component> pair in pairs)
                CopyFields(pair.Key, pair.Value);
            return root;
        }

        GameObject CreateCopy(GameObject source, Transform parent, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject copy = new GameObject(source.name);
            copy.m_ActiveSelf = parent == null ? false : source.m_ActiveSelf;
            copy.layer = source.layer;
            copy.tag = source.tag;
            m_Map[source] = copy;

            if (source.transform is RectTransform)
                EngineLoop.ToRectTransform(copy);
            Transform st = source.transform, ct = copy.transform;
            ct.m_LocalPosition = st.m_LocalPosition;
            ct.m_LocalRotation = st.m_LocalRotation;
            ct.m_LocalScale = st.m_LocalScale;
            m_Map[st] = ct;
            pairs.Add(new KeyValuePair<Component, Component>(st, ct));
            if (parent != null)
                EngineLoop.Reparent(ct, parent);

            foreach (Component c in source.m_Components)
            {
                if (c is Transform || c.m_Destroyed)
                    continue;
                Component cc = EngineLoop.CreateComponentRaw(copy, c.GetType());
                m_Map[c] = cc;
                pairs.Add(new KeyValuePair<Component, Component>(c, cc));
            }
            foreach (Transform child in st.m_Children.ToArray())
                CreateCopy(child.m_GameObject, ct, pairs);
            return copy;
        }

        static FieldInfo[] FieldsOf(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out FieldInfo[] fields))
                    return fields;
                List<FieldInfo> list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    if (t == typeof(Object) || t == typeof(Component) || t == typeof(Transform) || t == typeof(Behaviour) || t == typeof(Collider))
                        continue;
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsLiteral)
                            list.Add(f);
                }
                if (typeof(Behaviour).IsAssignableFrom(type))
                    list.Add(s_EnabledField);
                if (typeof(Collider).IsAssignableFrom(type))
                    list.Add(s_ColliderEnabledField);
                fields = list.ToArray();
                s_Fields[type] = fields;
                return fields;
            }
        }

        void CopyFields(object source, object target)
        {
            foreach (FieldInfo f in FieldsOf(source.GetType()))
            {
                object value = f.GetValue(source);
                if (!TryCopy(value, out object copied))
                    continue;    // not a kind of value Unity serializes: the clone keeps its own
                f.SetValue(target, copied);
            }
        }

        static bool IsPlainValue(Type t)
        {
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal);
        }

        bool TryCopy(object value, out object copy)
        {
            copy = value;
            // A null field stays null in the clone, while Unity's serializer gives a null field of
            // a [Serializable] class a new instance.
            if (value == null)
                return true;
            Type type = value.GetType();
            if (IsPlainValue(type))
                return true;
            if (value is Object obj)
            {
                copy = m_Map.TryGetValue(obj, out object mapped) ? mapped : obj;
                return true;
            }
            // Delegates are copied here, with any target rebound to its clone, while Unity does
            // not serialize delegate fields, so its clone would not receive them.
            if (value is Delegate del)
            {
                copy = CopyDelegate(del);
                return true;
            }
            if (type.IsValueType)
            {
                object boxed = CloneShallow(value);
                CopyFields(value, boxed);
                copy = boxed;
                return true;
            }
            if (m_Map.TryGetValue(value, out object done))
            {
                copy = done;
                return true;
            }
            if (value is Array array)
            {
                Array result = Array.CreateInstance(type.GetElementType(), array.Length);
                m_Map[value] = result;
                for (int i = 0; i < array.Length; i++)
                {
                    object item = array.GetValue(i);
                    result.SetValue(TryCopy(item, out object itemCopy) ? itemCopy : item, i);
                }
                copy = result;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                m_Map[value] = list;
                foreach (object item in (IList)value)
                    list.Add(TryCopy(item, out object itemCopy) ? itemCopy : item);
                copy = list;
                return true;
            }
            if (IsUserSerializable(type))
            {
                object result = CloneShallow(value);
                // The map makes two fields that share one [Serializable] object still share a
                // single copy in the clone, while Unity's serializer, without
                // [SerializeReference], gives each field its own separate copy.
                m_Map[value] = result;
                CopyFields(value, result);
                copy = result;
                return true;
            }
            return false;
        }

        /// <summary>
        /// As Unity's serializer does for a new script: serialized fields (public or [SerializeField]) of
        /// string, array, List and [Serializable] class types start as empty values instead of null.
        /// </summary>
        internal static void FillSerializedDefaults(object target, int depth)
        {
            if (depth > 7)
                return;
            for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                        continue;
                    if (f.GetValue(target) != null)
                        continue;
                    object value = NewSerializedValue(f.FieldType);
                    if (value == null)
                        continue;
                    f.SetValue(target, value);
                    if (!(value is string) && !(value is IList))
                        FillSerializedDefaults(value, depth + 1);
                }
            }
        }

        static object NewSerializedValue(Type type)
        {
            if (type == typeof(string))
                return "";
            if (type.IsArray && type.GetArrayRank() == 1)
                return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                return Activator.CreateInstance(type);
            if (type.IsClass && !type.IsAbstract && !typeof(Object).IsAssignableFrom(type) && !typeof(Delegate).IsAssignableFrom(type)
                && IsUserSerializable(type) && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            return null;
        }

        static bool IsUserSerializable(Type type)
        {
            return type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly && !(type.Namespace ?? "").StartsWith("System");
        }

        Delegate CopyDelegate(Delegate del)
        {
            Delegate result = null;
            foreach (Delegate single in del.GetInvocationList())
            {
                Delegate d = single;
                if (single.Target is Object target && m_Map.TryGetValue(target, out object mapped))
                    d = Delegate.CreateDelegate(single.GetType(), mapped, single.Method);
                result = Delegate.Combine(result, d);
            }
            return result;
        }
    }
}
