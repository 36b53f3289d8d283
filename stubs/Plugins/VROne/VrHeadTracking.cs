// Stand-in for the ZEISS VR ONE SDK's VrHeadTracking (the gyroscope head tracker): a plain behaviour.
using UnityEngine;

namespace VROne
{
    public class VrHeadTracking : MonoBehaviour
    {
    }
}
