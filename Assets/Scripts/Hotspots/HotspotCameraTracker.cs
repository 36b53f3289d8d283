using UnityEngine;


/// <summary>
/// Matches the FOV of a child camera with that of the main camera, while
/// part of the Hotspot system
/// </summary>
public class HotspotCameraTracker : MonoBehaviour 
{
    private Camera childCamera;

    private void Awake()
    {
        childCamera = GetComponent<Camera>();
    }

    // Match the FOV of the main camera
    private void LateUpdate()
    {
        // No enabled camera tagged MainCamera: keep the last copied FOV rather than throw.
        if (Camera.main == null) return;

        childCamera.fieldOfView = Camera.main.fieldOfView;
    }
}
