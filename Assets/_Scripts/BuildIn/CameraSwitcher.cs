/*
 * Chooses and switches the panorama camera setup: a side-by-side "duo" view for a headset, or a
 * single-screen view that is either gyroscope-driven or simple. Start picks the initial setup from
 * the device type and gyroscope support, and the public toggles switch between setups at runtime.
 * Each switch enables the matching UI buttons, hands a named camera holder to CameraContainer and
 * carries the current view rotation over so the view does not jump. The static mode fields are
 * shared by all instances, and OnSwitch fires after every change of the screen mode.
 */
using UnityEngine;
using System.Collections;

public class CameraSwitcher : MonoBehaviour {

    public delegate void CameraSwitch(CameraMode newCameraMode);
    /// <summary>
    /// Raised by SwitchCameraMode after currentMode has been stored, so listeners reading
    /// CurrentCameraMode see the new value.
    /// </summary>
    public static event CameraSwitch OnSwitch;

    public enum CameraMode { DuoScreen, SingleScreen }
    private static CameraMode currentMode;

    public enum SingleScreenCameraMode { GyroCam, SimpleCam }
    private static SingleScreenCameraMode singleCameraMode;

    public enum Headtracker { VROne = 1 }
   
    [SerializeField]
    private GameObject simpleCam, gyroCam, toggleGyroButton, duoCameraObject, singleCameraObject, cardboardToggleOn, cardboardToggleOff, cardboardTapButton;

    private static Headtracker headTracker = Headtracker.VROne;


    public void Start()
    {
        if (Settings.IsTablet)
        {
            CardboardToggleAvailability(false);
            SwitchCameraMode(CameraMode.SingleScreen);
            GyroToggleAvailability(Settings.SupportsGyroscope);
            CardboardTapAvailability(false);

            // The holder names must match the names CameraContainer registers; the same names are
            // used throughout this class.
            var cameraHolder = Settings.SupportsGyroscope ? CameraContainer.Instance.GetCamholderByName("PanoRendererSingleGyro") : CameraContainer.Instance.GetCamholderByName("PanoRendererSingleSimple");
            CameraContainer.Instance.CurrentCameraSet = cameraHolder;
            singleCameraMode = Settings.SupportsGyroscope ? SingleScreenCameraMode.GyroCam : SingleScreenCameraMode.SimpleCam;
        }
        else if (Settings.SupportsGyroscope)
        {
            CardboardToggleAvailability(true);
            CardboardTapAvailability(true);
            GyroToggleAvailability(false);
            SwitchCameraMode(CameraMode.DuoScreen);

            CameraContainer.Instance.CurrentCameraSet = CameraContainer.Instance.GetCamholderByName("PanoRendererDuo");
            singleCameraMode = SingleScreenCameraMode.GyroCam;
        }
        else
        {
            CardboardToggleAvailability(false);
            CardboardTapAvailability(false);
            GyroToggleAvailability(false);
            SwitchCameraMode(CameraMode.SingleScreen);

            CameraContainer.Instance.CurrentCameraSet = CameraContainer.Instance.GetCamholderByName("PanoRendererSingleSimple");
            singleCameraMode = SingleScreenCameraMode.SimpleCam;
        }
    }


    void CardboardTapAvailability(bool value)
    {
        cardboardTapButton.SetActive(value);
    }

    /// <summary>
    /// The "on" button is always hidden here; value only decides whether the "off" button is shown.
    /// </summary>
    void CardboardToggleAvailability(bool value)
    {
        cardboardToggleOn.SetActive(false);
        cardboardToggleOff.SetActive(value);
    }

    void GyroToggleAvailability(bool value)
    {
        toggleGyroButton.SetActive(value);
    }

    void SwitchCameraMode(CameraMode mode)
    {
        // Exactly one of the two camera objects ends up active, because the modes are compared
        // against mutually exclusive values.
        singleCameraObject.SetActive(mode == CameraMode.SingleScreen);
        duoCameraObject.SetActive(mode == CameraMode.DuoScreen);       
        currentMode = mode;
        if (OnSwitch != null)
            OnSwitch(mode);
    }

    [ContextMenu("ToggleGyro")]
    public void ToggleGyro()
    {
        // Which way to toggle is read from whether the simpleCam or gyroCam object is active, not
        // from singleCameraMode; if neither is active nothing happens.
        if (simpleCam != null && gyroCam != null)
        {
            Camera groupCamPerspective = CameraContainer.Instance.CurrentCameraSet.CenterCamera;
            SimpleCamera oldSimpleCamera = groupCamPerspective.GetComponent<SimpleCamera>();
            if (Debug.isDebugBuild && oldSimpleCamera.RotationAdditive != null)
                Debug.Log("Staging gyro rotation at: " + oldSimpleCamera.RotationAdditive.rotation.eulerAngles);
            if (IsSingleSimpleMode)
            {
                // Turning the gyroscope on runs as a coroutine, because the new holder's camera is
                // read one frame after it is made current.
                StartCoroutine(ToggleGyroOnRoutine(oldSimpleCamera));
                return;
            }
            if (IsSingleGyroMode)
            {
                CameraHolder cameraHolder = CameraContainer.Instance.GetCamholderByName("PanoRendererSingleSimple");
                CameraContainer.Instance.CurrentCameraSet = cameraHolder;
                singleCameraMode = SingleScreenCameraMode.SimpleCam;
                SimpleCamera newSimpleCamera = cameraHolder.CenterCamera.GetComponent<SimpleCamera>();
             
                // Copies the orbit rotation of the outgoing camera so the simple camera starts
                // looking where the gyro camera looked.
                newSimpleCamera.OrbitCam.OverrideRotation(oldSimpleCamera.OrbitCam.GetCurrentRotationVector);
                return;
            }
        }
        else
        {
            Debug.LogError("Simplecam or Gyrocam not set");
        }
    }

    IEnumerator ToggleGyroOnRoutine(SimpleCamera oldSimpleCamera)
    {
        CameraHolder cameraHolder = CameraContainer.Instance.GetCamholderByName("PanoRendererSingleGyro");
        CameraContainer.Instance.CurrentCameraSet = cameraHolder;
        // Waits one frame after switching the holder before fetching its SimpleCamera;
        // singleCameraMode still reads SimpleCam until this wait is over.
        yield return null;
        SimpleCamera gyroSimpleCamera = cameraHolder.CenterCamera.GetComponent<SimpleCamera>();
        gyroSimpleCamera.OrbitCam.OverrideRotation(oldSimpleCamera.OrbitCam.GetCurrentRotationVector);
        singleCameraMode = SingleScreenCameraMode.GyroCam;
    }

    // Toggle between duo screen mode and single screen mode, 
    // In this function the active duoCameraObject is used for determening the toggle! 
    public void ToggleCardboardMode()
    {
        if (duoCameraObject.activeSelf)
        {
            // switch to single cameramode;
            SingleScreenMode();
        }
        else
        {
            DuoScreenMode();
        }
    }

    public void SingleScreenMode()
    {
        SwitchCameraMode(CameraMode.SingleScreen);
        cardboardToggleOn.SetActive(Settings.SupportsGyroscope);
        cardboardToggleOff.SetActive(false);
        GyroToggleAvailability(Settings.SupportsGyroscope);
        CardboardTapAvailability(false);

        // The rotation is captured from the outgoing holder before CurrentCameraSet is replaced,
        // then written to the incoming holder's rotating object.
        Quaternion rotation = CameraContainer.Instance.CurrentCameraSet.RotatingObject.rotation;
        // The gyro holder is chosen only when the remembered single mode is GyroCam and the device
        // has a gyroscope; otherwise it falls back to the simple holder.
        if (singleCameraMode == SingleScreenCameraMode.GyroCam && Settings.SupportsGyroscope)
        {
            CameraHolder cameraHolder = CameraContainer.Instance.GetCamholderByName("PanoRendererSingleGyro");
            cameraHolder.RotatingObject.rotation = rotation;
            CameraContainer.Instance.CurrentCameraSet = cameraHolder;
        }
        else
        {
            CameraHolder cameraHolder = CameraContainer.Instance.GetCamholderByName("PanoRendererSingleSimple");
            cameraHolder.RotatingObject.rotation = rotation;
            CameraContainer.Instance.CurrentCameraSet = cameraHolder;
        }
    }

    public void DuoScreenMode()
    {
        SwitchCameraMode(CameraMode.DuoScreen);
        GyroToggleAvailability(false);
        cardboardToggleOn.SetActive(false);
        cardboardToggleOff.SetActive(true);
        CardboardTapAvailability(true);

        // Like SingleScreenMode, the rotation is read before the holder is replaced so the duo
        // view keeps the same direction.
        Quaternion rotation = CameraContainer.Instance.CurrentCameraSet.RotatingObject.rotation;

        CameraHolder cameraHolder = CameraContainer.Instance.GetCamholderByName("PanoRendererDuo");
        cameraHolder.RotatingObject.rotation = rotation;
        CameraContainer.Instance.CurrentCameraSet = cameraHolder;
    }

    public bool IsSingleGyroMode
    {
        get
        {
            if (gyroCam.activeSelf)
                return true;
            return false;
        }
    }

    public bool IsSingleSimpleMode
    {
        get
        {
            if (simpleCam.activeSelf)
                return true;
            return false;
        }
    }

    public static CameraMode CurrentCameraMode
    {
        get
        {
            return currentMode;
        }
    }

    public static SingleScreenCameraMode CurrentSingleCameraMode { 
        get { return singleCameraMode; }
        set { singleCameraMode = value; }
    }
    public static Headtracker CurrentHeadTracker
    {
        get
        {
            return headTracker;
        }
        set
        {
            // Applied to three holders in turn, after which the value is stored; a holder that is
            // missing or lacks the components only logs an error, so headTracker is updated even
            // if some holders were skipped.
            ChangeHeadtrackerTo(CameraContainer.Instance.GetCamholderByName("PanoRendererDuo"), value);
            ChangeHeadtrackerTo(CameraContainer.Instance.GetCamholderByName("PanoRendererSingleGyro"), value);
            ChangeHeadtrackerTo(CameraContainer.Instance.GetCamholderByName("ObjectBrowserDuo"), value);
            headTracker = value;
        }
    }

    static void ChangeHeadtrackerTo(CameraHolder holder, Headtracker tracker)
    {
        if (holder == null)
        {
            Debug.LogError("Holder was not found or passed on null");
            return;
        }

        if (Debug.isDebugBuild)
            Debug.Log("<color=red>Changing headtracking on: </color>" + holder.CameraParent.name);

        // Both head components must be on the holder's CameraParent; if either is missing the
        // method logs and returns without enabling anything.
        VROne.VROneSDKHead oldHeadtracker = holder.CameraParent.GetComponent<VROne.VROneSDKHead>();
        VROne.VrHeadTracking headTracker = holder.CameraParent.GetComponent<VROne.VrHeadTracking>();
        if (oldHeadtracker == null || headTracker == null)
        {
            Debug.LogError("VROne head / headtracker is null on camera parent");
            return;
        }


        // Only VROne is handled, which is the single member of Headtracker; it enables the shared
        // SDK instance and both head components.
        switch (tracker)
        {
            case Headtracker.VROne:
                VROne.VROneSDK.sharedInstance.enabled = true;
                oldHeadtracker.enabled = true;
                headTracker.enabled = true;
                break;
        }

        if (Debug.isDebugBuild)
            Debug.Log("<color=green>Changed headtracking to: </color>" + tracker.ToString());
    }
}
