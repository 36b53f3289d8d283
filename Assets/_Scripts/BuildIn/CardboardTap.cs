/*
 * Handles a tap on the headset view: toggles video playback while the VideoManager is active, then
 * notifies subscribers of OnCardboardTap.
 */
using UnityEngine;

public class CardboardTap : MonoBehaviour
{
    public delegate void CardboardTapEvent();

    public static event CardboardTapEvent OnCardboardTap;

    [SerializeField]
    private Camera leftEyeCamera;


    public void TapButtonVRView()
    {
        if (Manager<VideoManager>.Instance.Activated)
            Manager<VideoManager>.Instance.PlayPause();

        if (OnCardboardTap != null)
            OnCardboardTap();
    }
}
