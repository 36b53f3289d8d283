using UnityEngine;
using System.Collections.Generic;
using System.Linq;


/// <summary>
///     CameraHolder contains the different camera setups, each usecase for these camera setups needs a CameraSwitcher,
///     that references a camera holder.
///     The camera holder is contained in the cameracontainer, which is static. And all usecases of the climaeraswitcher
///     instance, varries on whether it is a singlescreen
///     video, singlescreen objectbrowser or stereoscopic videos.
/// </summary>
[System.Serializable]
public class CameraHolder
{
    /// <summary>
    ///     The Setup of the camera.
    ///     Duo: Contains two cameras, one for left eye and one for right eye.
    ///     Single: Contains either two cameras in a parent or a single camera. Made to be only visible on the centerEye.
    /// </summary>
    public enum CameraSetup
    {
        Single,
        Duo
    }
    

    /// <summary>
    /// The current setup within this cameraholder
    /// </summary>
    public CameraSetup Setup;

    /// <summary>
    /// The parent of the cameras, can be an emptyparent or the camera itself
    /// </summary>
    public GameObject CameraParent;
    /// <summary>
    /// Left camera, can be empty if Setup is Single
    /// </summary>
    public Camera LeftCamera;
    /// <summary>
    /// Right camera, can be empty if Setup is Single 
    /// </summary>
    public Camera RightCamera;
    /// <summary>
    /// Center camera, can be empty if Setup is Duo.
    /// </summary>
    public Camera CenterCamera;

    /// <summary>
    /// The parent to the objects that need to rotate, like Hotspots. RotatingObject.localEulerAngles would be set to (0,0,0)
    /// </summary>
    public Transform RotatingObject;

    /// <summary>
    /// The name of the Cameraholder
    /// </summary>
    public string SetupName = string.Empty;
}

/// <summary>
/// Scene-wide registry of camera holders, looked up by SetupName. The first container to wake
/// becomes Instance.
/// </summary>
public class CameraContainer : MonoBehaviour
{
    static CameraContainer cameraContainer;
    public static CameraContainer Instance
    {
        get { return cameraContainer; }
    }

    /// <summary>
    ///     The list of cameraholders. All cameraholders sets are mostly called by their String name in the CameraContainer.
    /// </summary>
    [SerializeField]
    List<CameraHolder> camHolderList = new List<CameraHolder>();

    /// <summary>
    /// The camerSwitcher to switch between the different camera holder sets.
    /// </summary>
    public CameraSwitcher cameraSwitcher;
    public CameraSwitcher CameraSwitcher {get{ return cameraSwitcher; }}

    public List<CameraHolder> CamHolderList
    {
        get { return camHolderList; }
    }

    /// <summary>
    /// These must match a holder's SetupName exactly, since lookup uses string Equals
    /// (case-sensitive, ordinal).
    /// </summary>
    public static string VRRendererCameraSet = "PanoRendererDuo";
    public static string SingleGyroCameraSet = "PanoRendererSingleGyro";
    public static string SingleSimpleCameraSet = "PanoRendererSingleSimple";
    public static string ObjectBrowserCameraSet = "ObjectBrowserDuo";

    CameraHolder currentCameraSet = null;

    /// <summary>
    /// The current camera container
    /// </summary>
    public CameraHolder CurrentCameraSet
    {
        get
        {
            // Falls back to the stereo holder on first read. If no holder carries that name this
            // stays null, and the lookup repeats on every read.
            if (currentCameraSet == null)
            {
                currentCameraSet = GetCamholderByName(VRRendererCameraSet);
            }
            return currentCameraSet;
        }
        set
        {
            // Ensures there is a previous set to hide, so the first assignment hides the default
            // stereo set before showing the new one.
            if (currentCameraSet == null)
            {
                currentCameraSet = GetCamholderByName(VRRendererCameraSet);
            }

            // Hide before show: assigning the holder that is already current leaves it visible. A
            // null value throws in SetVisibilityCameraSet.
            SetVisibilityCameraSet(currentCameraSet, false);
            currentCameraSet = value;
            SetVisibilityCameraSet(currentCameraSet, true);
        }
    }

    /// <summary>
    /// The sesond current camera container for easy referencing, due to single screen video modes
    /// </summary>
    public CameraHolder CurrentSingleCameraSet
    {
        get
        {
           // Every mode other than SimpleCam, including unknown ones, uses the gyro holder.
           switch (CameraSwitcher.CurrentSingleCameraMode)
            {
                case CameraSwitcher.SingleScreenCameraMode.GyroCam:
                    return GetCamholderByName(SingleGyroCameraSet);

                case CameraSwitcher.SingleScreenCameraMode.SimpleCam:
                    return GetCamholderByName(SingleSimpleCameraSet);

                default:
                    return GetCamholderByName(SingleGyroCameraSet);

            }
        }
    }

    public void Awake()
    {
        // A later container removes only this component, not its GameObject; the first one stays
        // Instance.
        if (cameraContainer == null)
        {
            cameraContainer = this;
        }
        else
        {
            Destroy(this);
        }
    }

    public CameraHolder GetCamholderByName(string holderName)
    {
        // Returns null when no holder matches. A holder whose SetupName is null throws here.
        return camHolderList.FirstOrDefault(x => x.SetupName.Equals(holderName));
    }

    void SetVisibilityCameraSet(CameraHolder holder, bool value)
    {
        // CameraParent must be assigned, while each camera is optional. When a camera is the
        // parent itself, it is set twice to the same value.
        holder.CameraParent.SetActive(value);

        if (holder.LeftCamera != null)
        {
            holder.LeftCamera.gameObject.SetActive(value);
        }

        if (holder.RightCamera != null)
        {
            holder.RightCamera.gameObject.SetActive(value);
        }

        if (holder.CenterCamera != null)
        {
            holder.CenterCamera.gameObject.SetActive(value);
        }
    }
}
