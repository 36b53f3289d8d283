using UnityEngine;

public class VRButtonMenuManager : MonoBehaviour
{
    public GameObject ButtonMenu;
    public GameObject ButtonMenuAlwaysOn; // menu used in single screen mode

    public void Start()
    {
        // wait 1 frame fro the managers and objects to initialize - required for menus since it relies on settings
        Lanneza.General.NextFrame(this, Initialize);
    }

    public void OnEnable()
    {
        // Subscribed only while enabled and removed in OnDisable, so a disabled or destroyed
        // manager is never called on a camera switch.
        CameraSwitcher.OnSwitch += OnCameraSwitch;
    }

    public void OnDisable()
    {
        CameraSwitcher.OnSwitch -= OnCameraSwitch;
    }

    public void Initialize()
    {
        // run the camera mode check to enable the menu that best fits the camera

        OnCameraSwitch(CameraSwitcher.CurrentCameraMode);
    }

    public void OnCameraSwitch(CameraSwitcher.CameraMode camMode)
    {
        // enable the appropriate menu

        switch (camMode)
        {
            case CameraSwitcher.CameraMode.DuoScreen:

                // Duo screen shows exactly one of the two menus, chosen by the
                // VRMenuButtonsAlwaysOn setting.
                ButtonMenu.SetActive(!Manager<Settings>.Instance.VRMenuButtonsAlwaysOn);
                ButtonMenuAlwaysOn.SetActive(Manager<Settings>.Instance.VRMenuButtonsAlwaysOn);

                break;

            case CameraSwitcher.CameraMode.SingleScreen:

                ButtonMenu.SetActive(false);
                ButtonMenuAlwaysOn.SetActive(true);

                break;
        }
    }

}
