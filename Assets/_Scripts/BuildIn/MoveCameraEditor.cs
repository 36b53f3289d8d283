/*
 * Rotates the object by dragging the mouse with the left button, in the editor only; in player
 * builds the component destroys itself in Awake.
 */
using UnityEngine;

public class MoveCameraEditor : MonoBehaviour
{
    public RotationAxes axes = RotationAxes.MouseXAndY;
    /// <summary>
    /// Pitch accumulates here rather than being read from the transform, so it can be clamped
    /// between minimumY and maximumY.
    /// </summary>
    private float rotationY = 0f;

    public float sensitivityX = 15f;
    public float sensitivityY = 15f;

    public float minimumX = -360f;
    public float maximumX = 360f;

    public float minimumY = -60f;
    public float maximumY = 60f;

    public enum RotationAxes { MouseXAndY = 0, MouseX = 1, MouseY = 2 }

    public void Awake()
    {
        if (!Application.isEditor)
            Destroy(this);
    }

    void Update()
    {
        if (Input.GetMouseButton(0))
        {
            if (axes == RotationAxes.MouseXAndY)
            {
                // Yaw builds on the current local angle, so it is not clamped.
                float rotationX = transform.localEulerAngles.y + Input.GetAxis("Mouse X") * sensitivityX;

                rotationY += Input.GetAxis("Mouse Y") * sensitivityY;
                rotationY = Mathf.Clamp(rotationY, minimumY, maximumY);

                // Pitch is negated because a positive X euler angle tilts the view down, while
                // moving the mouse up should tilt it up.
                transform.localEulerAngles = new Vector3(-rotationY, rotationX, 0);
            }
            else if (axes == RotationAxes.MouseX)
            {
                // Rotates around the local Y axis by the frame's mouse delta, leaving pitch
                // unchanged.
                transform.Rotate(0, Input.GetAxis("Mouse X") * sensitivityX, 0);
            }
            else
            {
                rotationY += Input.GetAxis("Mouse Y") * sensitivityY;
                rotationY = Mathf.Clamp(rotationY, minimumY, maximumY);

                transform.localEulerAngles = new Vector3(-rotationY, transform.localEulerAngles.y, 0);
            }
        }
    }
}
