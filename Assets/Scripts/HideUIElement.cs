/*
 * Shows or hides its game object once at Start, from Settings.IsTablet and HideType, so an element
 * appears only on tablets or only on phones.
 */
using UnityEngine;

public class HideUIElement : MonoBehaviour
{
    public HideWhenTypeEnum HideType = HideWhenTypeEnum.tablet;

    /// <summary> Scan settings and determine the state of this element </summary>
    public void Start()
    {
        //Object to be set
        bool objectEnabled = true;

        switch (HideType)
        {
            // The case names when to hide, so phone hides the element unless the device is a
            // tablet.
            case HideWhenTypeEnum.phone:
                if (!Settings.IsTablet)
                {
                    objectEnabled = false;
                }
                break;
            case HideWhenTypeEnum.tablet:
                if (Settings.IsTablet)
                {
                    objectEnabled = false;
                }
                break;
            // A value outside the enum leaves the element visible.
            default:
                objectEnabled = true;
                break;
        }

        this.gameObject.SetActive(objectEnabled);
    }

    public enum HideWhenTypeEnum { phone, tablet }
}
