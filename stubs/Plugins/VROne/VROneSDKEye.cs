// Stand-in for the ZEISS VR ONE SDK's VROneSDKEye (one eye's camera effects): a plain behaviour.
using UnityEngine;

namespace VROne
{
    public class VROneSDKEye : MonoBehaviour
    {
    }
}
