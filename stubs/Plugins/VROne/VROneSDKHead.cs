// Stand-in for the ZEISS VR ONE SDK's VROneSDKHead (the head's transform driver): a plain behaviour.
using UnityEngine;

namespace VROne
{
    public class VROneSDKHead : MonoBehaviour
    {
    }
}
