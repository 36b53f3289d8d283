// Stand-in for the ZEISS VR ONE SDK's VROneSDKLUTDistortion (the lens distortion image effect):
// a plain behaviour that keeps whether it is mirrored.
using UnityEngine;

namespace VROne
{
    public class VROneSDKLUTDistortion : MonoBehaviour
    {
        public bool isMirrored;
    }
}
