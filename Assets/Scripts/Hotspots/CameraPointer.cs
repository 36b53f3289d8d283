/*
 * Keeps one scene-wide instance that shows and hides three pointer canvases to match a camera
 * setup. SetActivePointerForCamera first gives the canvases the holder's cameras. It then turns on
 * either the center canvas (Single) or both eye canvases (Duo). DisablePointer hides all three,
 * and IsPointerActive reports whether any of them is showing under an active parent.
 */
using UnityEngine;

public class CameraPointer : MonoBehaviour
{
    static CameraPointer cameraPointer;

    /// <summary>
    /// Points to either LeftEyePointerSpace o CenterPointer. RightEyeCamera doesn't require any pointer. 
    /// </summary>
    [SerializeField]
    GameObject pointerParent;

    [SerializeField]
    Canvas leftEyePointer;
    [SerializeField]
    Canvas rightEyePointer;
    [SerializeField]
    Canvas centerPointer;

    /// <summary>
    /// True only when the parent is active in the hierarchy and at least one canvas is itself
    /// switched on; the canvases' own hierarchy state is not checked.
    /// </summary>
    public bool IsPointerActive
    {
        get
        {
            if (pointerParent.activeSelf && pointerParent.activeInHierarchy)
            {
                if (leftEyePointer.gameObject.activeSelf || rightEyePointer.gameObject.activeSelf || centerPointer.gameObject.activeSelf)
                    return true;
            }

            return false;
        }
    }

    public static CameraPointer Instance
    {
        get { return cameraPointer; }
    }

    /// <summary>
    /// The first instance to wake becomes Instance, and later ones remove only this component,
    /// leaving their GameObject in place. When no parent is assigned, this object's own GameObject
    /// serves as the parent.
    /// </summary>
    public void Awake()
    {
        if (cameraPointer == null)
        {
            cameraPointer = this;

            if (pointerParent == null)
            {
                pointerParent = gameObject;
            }
        }
        else {
            Destroy(this);
        }
    }

    public void SetActivePointerForCamera(CameraHolder holder)
    {
        if (holder == null)
        {
            Debug.LogError("Trying to set active pointer but holder is null");
            return;
        }

        // Only the canvases used by the holder's setup get a camera; the others keep their old
        // camera but are hidden by the switch below.
        SetUICamera(holder);

        switch(holder.Setup) {
            case CameraHolder.CameraSetup.Single:
                leftEyePointer.gameObject.SetActive(false);
                rightEyePointer.gameObject.SetActive(false);
                centerPointer.gameObject.SetActive(true);
                break;
            case CameraHolder.CameraSetup.Duo:
                leftEyePointer.gameObject.SetActive(true);
                rightEyePointer.gameObject.SetActive(true);
                centerPointer.gameObject.SetActive(false);
                break;
        }
    }

    void SetUICamera(CameraHolder holder)
    {
        if (holder == null)
        {
            Debug.LogError("Holder is null");
            return;
        }

        switch (holder.Setup)
        {
            case CameraHolder.CameraSetup.Single:
                centerPointer.worldCamera = holder.CenterCamera;
                break;
            case CameraHolder.CameraSetup.Duo:
                leftEyePointer.worldCamera = holder.LeftCamera;
                rightEyePointer.worldCamera = holder.RightCamera;
                break;
        }
    }

    public void DisablePointer()
    {
        leftEyePointer.gameObject.SetActive(false);
        rightEyePointer.gameObject.SetActive(false);
        centerPointer.gameObject.SetActive(false);
    }
}
