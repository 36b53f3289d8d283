// Stand-in for the ZEISS VR ONE SDK's VROneSDK component: a plain behaviour with its shared instance.
using UnityEngine;

namespace VROne
{
    public class VROneSDK : MonoBehaviour
    {
        private static VROneSDK instance;

        /// <summary>
        /// The scene's VROneSDK; one is created when the scene has none.
        /// </summary>
        public static VROneSDK sharedInstance
        {
            get
            {
                if (instance == null)
                    instance = FindObjectOfType<VROneSDK>();

                if (instance == null)
                    instance = new GameObject("VROneSDK").AddComponent<VROneSDK>();

                return instance;
            }
        }

        void Awake()
        {
            if (instance == null)
                instance = this;
        }
    }
}
