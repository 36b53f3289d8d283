using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

#pragma warning disable SYSLIB0050

/// <summary>
/// What the Unity editor's inspector and the scene file did: set the serialized fields of a component (private ones too),
/// and give every serialized field the value Unity's deserialization gives it when the scene holds nothing for it
/// (an empty list, array, string, event or curve, a new instance of a serializable class).
/// </summary>
public static class Inspector
{
    const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    #region Setting fields

    /// <summary>
    /// Sets a field of the object, looking in the object's class and its base classes.
    /// </summary>
    public static void Set(object target, string field, object value)
    {
        FieldInfo info = FindField(target.GetType(), field);
        if (info == null)
            throw new MissingFieldException(target.GetType().Name, field);

        info.SetValue(target, value);
    }

    /// <summary>
    /// Sets several fields at once: Set(target, ("a", 1), ("b", x)).
    /// </summary>
    public static void Set(object target, params (string field, object value)[] fields)
    {
        foreach (var f in fields)
            Set(target, f.field, f.value);
    }

    public static T Get<T>(object target, string field)
    {
        FieldInfo info = FindField(target.GetType(), field);
        if (info == null)
            throw new MissingFieldException(target.GetType().Name, field);

        return (T)info.GetValue(target);
    }

    /// <summary>
    /// Creates an instance of a serializable class nested in the given type (such as a private [Serializable] class).
    /// </summary>
    public static object NewNested(Type outer, string nestedName, params (string field, object value)[] fields)
    {
        Type nested = outer.GetNestedType(nestedName, BindingFlags.Public | BindingFlags.NonPublic);
        object instance = Activator.CreateInstance(nested, true);
        Set(instance, fields);
        return instance;
    }

    static FieldInfo FindField(Type type, string field)
    {
        for (Type t = type; t != null; t = t.BaseType)
        {
            FieldInfo info = t.GetField(field, InstanceFields);
            if (info != null)
                return info;
        }
        return null;
    }

    #endregion

    #region Unity's defaults

    /// <summary>
    /// Gives the serialized fields of the component that are still null the value Unity's deserialization gives them.
    /// </summary>
    public static void FillDefaults(object target)
    {
        for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
        {
            if (t.Assembly == typeof(MonoBehaviour).Assembly)
                break;

            foreach (FieldInfo info in t.GetFields(InstanceFields))
            {
                if (!IsSerialized(info) || info.GetValue(target) != null)
                    continue;

                object value = DefaultValue(info.FieldType, 0);
                if (value != null)
                    info.SetValue(target, value);
            }
        }
    }

    static bool IsSerialized(FieldInfo info)
    {
        if (info.IsStatic || info.IsInitOnly || info.IsNotSerialized)
            return false;
        if (info.Name.Contains("k__BackingField"))
            return false;

        return info.IsPublic || info.GetCustomAttribute<SerializeField>() != null;
    }

    static object DefaultValue(Type type, int depth)
    {
        if (depth > 4)
            return null;
        if (type == typeof(string))
            return string.Empty;
        if (type.IsArray)
            return Array.CreateInstance(type.GetElementType(), 0);
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            return Activator.CreateInstance(type);
        if (type == typeof(AnimationCurve))
            return new AnimationCurve();
        if (typeof(UnityEngine.Object).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface || type.IsValueType)
            return null;
        if (!type.IsSerializable)
            return null;
        if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
            return null;

        object instance = Activator.CreateInstance(type, true);
        foreach (FieldInfo info in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            if (IsSerialized(info) && info.GetValue(instance) == null)
            {
                object value = DefaultValue(info.FieldType, depth + 1);
                if (value != null)
                    info.SetValue(instance, value);
            }
        }
        return instance;
    }

    #endregion
}
