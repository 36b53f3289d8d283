using UnityEngine;


/// <summary>
/// Matches the FOV of a child camera with that of the main camera, while
/// part of the Hotspot system
/// </summary>
public class HotspotCameraTracker : MonoBehaviour 
{
    private Camera mainCamera;

    private void Awake()
    {
        mainCamera = GetComponent<Camera>();
    }

    // Match the FOV of the main camera
    private void LateUpdate()
    {
        if (Camera.main == null) return;

        mainCamera.fieldOfView = Camera.main.fieldOfView;
    }
}
