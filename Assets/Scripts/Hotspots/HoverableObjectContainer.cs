/*
 * Exposes inspector-wired events that ViewCheck invokes when its gaze ray starts or stops hitting
 * this box collider.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(BoxCollider))]
public class HoverableObjectContainer : MonoBehaviour {

    [System.Serializable]
    public class HoverableObjectEvent : UnityEvent { }

    public HoverableObjectEvent OnHoverEnter;
    public HoverableObjectEvent OnHoverEnd;

}
