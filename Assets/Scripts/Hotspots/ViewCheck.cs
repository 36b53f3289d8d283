/*
 * Casts a ray from the center of its camera's viewport every LateUpdate to track which hover
 * container and which hoverable object the user is looking at. Containers get OnHoverEnter and
 * OnHoverEnd and can bring up the camera pointer. Hoverable objects get HoverStart and HoverEnd
 * through SwapCurrentAndActivate and ClearCurrent, so at most one object is in hover at a time.
 * Cardboard taps and magnet pulls activate currentObject, or toggle the button menu when there is
 * none.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// ViewCheck needs to be on the main camera, so the camera can access the cameraswitcher, to activate a hoverableobject.
/// </summary>
[RequireComponent(typeof(Camera))]
public class ViewCheck : MonoBehaviour
{
    [SerializeField]
    HoverableObject currentObject;

    [SerializeField]
    bool rayCheckHoverableContainer;

    [SerializeField]
    bool usePointer;

    [SerializeField]
    bool rayCheckHoverableObject;

    [SerializeField]
    VRButtonMenu vrButtonMenu;

    HoverableObjectContainer currentContainer;

    int hoverableContainerLayerMask;
    int hoverableObjectLayerMask;
    int hotspotLayerMask;
    int hotspotOrHoverableObjectLayerMask;

    Camera cam;

    public void Awake()
    {
        // Each mask has only the bit for its named layer set, so a raycast hits only that layer;
        // the combined mask lets one ray find either hotspots or hoverable objects.
        hoverableContainerLayerMask = 1 << LayerMask.NameToLayer("HoverableObjectContainer");
        hoverableObjectLayerMask = 1 << LayerMask.NameToLayer("HoverableObject");
        hotspotLayerMask = 1 << LayerMask.NameToLayer("Hotspots");
        hotspotOrHoverableObjectLayerMask = hoverableObjectLayerMask | hotspotLayerMask;
        cam = GetComponent<Camera>();
    }

    public void OnEnable()
    {
        // These are paired with the removals in OnDisable, so a disabled camera keeps no handlers
        // and re-enabling it adds no duplicates.
        MagnetSensor.OnMagnetPull += OnCardboardActivate;

        CardboardTap.OnCardboardTap += OnCardboardActivate;
    }

    void OnCardboardActivate()
    {
        if (currentObject != null)
        {
            if (currentObject is Hotspot)
            {
                Hotspot hotspot = (Hotspot)currentObject;
                hotspot.WarpLoader.Activate();
            }
            else
                currentObject.Activate(false);
        }
        else if (vrButtonMenu.gameObject.activeInHierarchy)
        {
            // Make sure to only hide when we are not looking at one
            // of the hoverableobject
            vrButtonMenu.OnToggleMenu();
        }
    }

    void LateUpdate()
    {
        // The hovered object is left as it is here, because the object raycast below is skipped
        // until switching ends.
        if (Manager<PanoramaManager>.Instance.isSwitching)
        {
            if (currentContainer != null)
                currentContainer.OnHoverEnd.Invoke();
            currentContainer = null;
            CameraPointer.Instance.DisablePointer();
            return;
        }

        Ray ray = cam.ViewportPointToRay(new Vector3(.5f, .5f));
        if (rayCheckHoverableContainer)
        {
            RaycastHit hit;

            if (Physics.Raycast(ray, out hit, cam.farClipPlane, hoverableContainerLayerMask))
            {
                var temp = hit.transform.GetComponent<HoverableObjectContainer>();

                // A hit on this layer that has no HoverableObjectContainer leaves the current
                // container and the pointer unchanged.
                if (temp != null)
                {
                    // New
                    if (currentContainer != temp)
                    {
                        // When the container changes, the old one's OnHoverEnd fires before the
                        // new one's OnHoverEnter; staying on the same container fires nothing.
                        if (currentContainer != null)
                            currentContainer.OnHoverEnd.Invoke();
                        currentContainer = temp;
                        currentContainer.OnHoverEnter.Invoke();

                        if (usePointer)
                        {
                            CameraPointer.Instance.SetActivePointerForCamera(CameraContainer.Instance.CurrentCameraSet);
                        }
                    }

                }
            }
            else 
            {
                // On a miss, the pointer is hidden one frame after the container is cleared. The
                // first missing frame ends the hover, and the next finds no container and disables
                // the pointer.
                if(currentContainer != null) {
                    currentContainer.OnHoverEnd.Invoke();
                    currentContainer = null;
                }
                else if (CameraPointer.Instance.IsPointerActive)
                {
                    CameraPointer.Instance.DisablePointer();
                }
            }
        }
        if (rayCheckHoverableObject)
        {
            RaycastHit hit;

            if (Physics.Raycast(ray, out hit, cam.farClipPlane, hotspotOrHoverableObjectLayerMask))
            {
                var test = hit.transform.GetComponent<HoverableObject>();

                if (test != null)
                {
                    if (test.LegacyPointer)
                        test.UpdateViewPointer(cam, hit);
                    SwapCurrentAndActivate(test);
                }

                else
                    ClearCurrent();
            }
            else
                ClearCurrent();
        }
    }

    /// <summary>
    /// Will Swap the old current HoverableObject with the new one.
    /// Has a safeguard against double raycast, if the new "HoverableObject" is already the currentObject.
    /// </summary>
    /// <param name="hoverableObject"> The new Hoverableobject </param>
    /// <returns></returns>
    bool SwapCurrentAndActivate(HoverableObject hoverableObject)
    {
        // Returns true when the object is already current, so a hit repeated every frame does not
        // call HoverEnd or HoverStart again; it returns false after a swap.
        if (hoverableObject == currentObject)
        {
            return true;
        }

        if (currentObject != null)
        {
            currentObject.HoverEnd();
        }

        currentObject = hoverableObject;
        currentObject.HoverStart();

        return false;
    }

    void ClearCurrent()
    {
        if (currentObject == null)
        {
            return;
        }

        currentObject.HoverEnd();
        currentObject = null;
    }

    public void OnDisable()
    {
        MagnetSensor.OnMagnetPull -= OnCardboardActivate;
        CardboardTap.OnCardboardTap -= OnCardboardActivate;
        // Ending the hover stops the object from counting toward activation after the camera is
        // disabled.
        ClearCurrent();
    }
}
