using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A listener that the scene wired in the inspector (Unity's persistent call): when the object wakes up, the call is added
/// to the Button's onClick, the Toggle's, InputField's or Dropdown's onValueChanged on the same object; or it is an
/// EventTrigger's entry for a pointer event (PointerDown, PointerUp) that the pointer raises on the object.
/// The target is a serialized reference, so a copy of a prefab calls its own copy of the target.
/// </summary>
public class PersistentCall : MonoBehaviour
{
    #region Unity Inspector
    [SerializeField]
    private Component target;
    [SerializeField]
    private string method;
    [SerializeField]
    private UnityEngine.Object objectArgument;
    [SerializeField]
    private bool useIntArgument;
    [SerializeField]
    private int intArgument;
    [SerializeField]
    private bool useBoolArgument;
    [SerializeField]
    private bool boolArgument;
    [SerializeField]
    private string pointerEvent;
    #endregion

    /// <summary>
    /// Adds a persistent call to the given object (to be done while the object is asleep, as a scene does).
    /// </summary>
    public static PersistentCall Add(GameObject source, Component target, string method, UnityEngine.Object objectArgument = null, int? intArgument = null, bool? boolArgument = null, string pointerEvent = null)
    {
        PersistentCall call = source.AddComponent<PersistentCall>();
        call.target = target;
        call.method = method;
        call.objectArgument = objectArgument;
        call.useIntArgument = intArgument.HasValue;
        call.intArgument = intArgument.GetValueOrDefault();
        call.useBoolArgument = boolArgument.HasValue;
        call.boolArgument = boolArgument.GetValueOrDefault();
        call.pointerEvent = pointerEvent;
        return call;
    }

    /// <summary>The pointer's event on the object: runs the calls wired to it with the event's data.</summary>
    public static void RaisePointerEvent(GameObject source, string pointerEvent)
    {
        foreach (PersistentCall call in source.GetComponentsInChildren<PersistentCall>())
            if (call.gameObject == source && call.pointerEvent == pointerEvent)
                call.Call(new BaseEventData(EventSystem.current));
    }

    [NonSerialized]
    private bool wired;

    /// <summary>Adds the call to the event once: at wake-up, or before for an object that sleeps (see SceneBuilder.Bind).</summary>
    public void Awake()
    {
        if (wired)
            return;
        wired = true;
        if (!string.IsNullOrEmpty(pointerEvent))
            return;

        Button button = GetComponent<Button>();
        if (button != null)
        {
            button.onClick.AddListener(() => Call(null));
            return;
        }

        Toggle toggle = GetComponent<Toggle>();
        if (toggle != null)
        {
            toggle.onValueChanged.AddListener(value => Call(value));
            return;
        }

        InputField inputField = GetComponent<InputField>();
        if (inputField != null)
        {
            inputField.onValueChanged.AddListener(value => Call(value));
            return;
        }

        Dropdown dropdown = GetComponent<Dropdown>();
        if (dropdown != null)
        {
            dropdown.onValueChanged.AddListener(value => Call(value));
            return;
        }

        Debug.LogError("No Button, Toggle, InputField or Dropdown for the call " + method + " on " + gameObject.name);
    }

    /// <summary>
    /// Calls the method (or property setter) with the static argument if one is set, else with the event's value.
    /// </summary>
    void Call(object eventValue)
    {
        if (target == null)
        {
            Debug.LogError("Missing target of the call " + method + " on " + gameObject.name);
            return;
        }

        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

        object argument = objectArgument != null ? objectArgument : useIntArgument ? intArgument : useBoolArgument ? boolArgument : eventValue;

        PropertyInfo property = target.GetType().GetProperty(method, flags);
        if (property != null && property.CanWrite)
        {
            property.SetValue(target, argument);
            return;
        }

        MethodInfo[] candidates = target.GetType().GetMethods(flags).Where(m => m.Name == method).ToArray();
        MethodInfo info = candidates.FirstOrDefault(m => m.GetParameters().Length == 1 && argument != null && m.GetParameters()[0].ParameterType.IsInstanceOfType(argument))
            ?? candidates.FirstOrDefault(m => m.GetParameters().Length == 0);

        if (info == null)
        {
            Debug.LogError("No method " + method + " on " + target.GetType().Name + " for the call on " + gameObject.name);
            return;
        }

        try
        {
            info.Invoke(target, info.GetParameters().Length == 0 ? null : new[] { argument });
        }
        catch (TargetInvocationException e)
        {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
        }
    }
}
