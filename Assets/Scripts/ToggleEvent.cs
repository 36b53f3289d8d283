using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// This script contains a partial/component class containing custom UnityEvent created to handle toggle events to visual buttons.
/// </summary>
public class ToggleEvents : MonoBehaviour
{
    public ToggleEvent OnToggle;

    /// <summary>
    /// Always receives the opposite of OnToggle's value and is invoked after it.
    /// </summary>
    public ToggleEvent OnToggleInvert;

    /// <summary>
    /// A concrete serializable subclass is needed for the Inspector to show and store a
    /// UnityEvent&lt;bool&gt;.
    /// </summary>
    [System.Serializable]
    public class ToggleEvent : UnityEvent<bool>
    {
    }

    /// <summary>
    /// Called when the even occurs
    /// </summary>
    /// <param name="value"></param>
    public void Toggle(bool value)
    {
        // Invoke to UnityEvent
        OnToggle.Invoke(value);

        // Invoke to the pair
        OnToggleInvert.Invoke(!value);
    }
}
