/*
 * Sizes and positions the left and right eye cameras of a stereo view in physical screen units,
 * taken from the device DPI and a per-preset eye distance and lens height. The static preset and
 * distortion flag are shared through ScalingChanged, so every instance rescales when either
 * changes. Rescaling also runs on enable, one frame after Start and on a landscape orientation
 * change, and waits a frame while the screen is still taller than wide. After sizing,
 * SetVROneScripts turns the VROne eye and distortion components on or off and sets the field of
 * view.
 */
using UnityEngine;
using Lanneza;
using System.Collections.Generic;
using System.Linq;
using System;

public class CardboardScaler : MonoBehaviour
{
    [Serializable]
    public struct ScaleParas
    {
        public enum ScaleMode { IPDAndLensPos, IPDOnly, LensOnly, FullScreen }
        /// <summary>
        /// IPDOnly sets only the horizontal layout and LensOnly only the vertical; FullScreen
        /// matches neither check in Scale, so the eyes fill each half in full height.
        /// </summary>
        public ScaleMode Mode;
        /// <summary>
        /// Eye distance in centimetres.
        /// </summary>
        public float IPD;
        /// <summary>
        /// Lens centre height in centimetres, turned into inches in Scale.
        /// </summary>
        public float lensYPos;

        public override string ToString()
        {
            return string.Format("ScaleParas( Mode: {0}; IPD: {1}; LensPosition: {2}", Mode, IPD, lensYPos);
        }
    }
    [Serializable]
    public class ParaHolder
    {
        public CBScalingPreset Preset;
        public ScaleParas Paras;
    }

    public const float CmToInch = (39.37008f / 100);
    public const float InchToCm = (2.54f);
    const float bezelInCm = 0.5f;

    float fieldOfViewCardboard;
    public enum CBScalingPreset { Cardboard = 8, CardboardV2 = 11, FullSize = 9, VROne = 10 }


    [SerializeField]
    private List<ParaHolder> ScaleParameters = new List<ParaHolder>();

    ScreenOrientation orientation;

    static CBScalingPreset scalingPreset = CBScalingPreset.Cardboard;

    [SerializeField]
    Camera Left, Right;

    static bool vrOneDistortion;

    public static CBScalingPreset ScalingPreset
    {
        get
        {
            return scalingPreset;
        }

        set
        {
            // The event fires only on a real change, so setting the same preset again causes no
            // rescale.
            if (value != scalingPreset)
            {
                scalingPreset = value;
                if (ScalingChanged != null)
                    ScalingChanged(value, vrOneDistortion);
            }
        }
    }

    public static bool VROneDistortion
    {
        get
        {
            return vrOneDistortion;
        }

        set
        {
            if (value != vrOneDistortion)
            {
                vrOneDistortion = value;
                if (ScalingChanged != null)
                    ScalingChanged(scalingPreset, value);
            }
        }
    }

    void Awake()
    {
        GetFov();
        // Subscribes to a static event, so each scaler rescales whenever any code changes the
        // preset or the distortion flag.
        ScalingChanged += CardboardScaler_ScalingChanged;
    }

    void Start()
    {
        General.NextFrame(this, Scale);
    }

    void Update()
    {
        if (UnityEngine.Screen.orientation != orientation)
        {
            // A portrait orientation is only recorded, with no rescale; a landscape one is
            // recorded and rescaled only once width exceeds height, so until then the check runs
            // again on the next frame.
            if (UnityEngine.Screen.orientation == ScreenOrientation.Portrait || UnityEngine.Screen.orientation == ScreenOrientation.PortraitUpsideDown)
                orientation = UnityEngine.Screen.orientation;
            else if (UnityEngine.Screen.width > UnityEngine.Screen.height)
            {
                orientation = UnityEngine.Screen.orientation;
                General.NextFrame(this, Scale);
            }
        }
    }

    public delegate void ScalingChangedHandler(CBScalingPreset newPreset, bool newDistortion);
    public static event ScalingChangedHandler ScalingChanged;

    void CardboardScaler_ScalingChanged(CBScalingPreset newPreset, bool distortion)
    {
        Scale();
    }

    void Scale()
    {
        // First throws if ScaleParameters has no entry for the current preset, so each preset in
        // use needs one.
        ScaleParas paras = ScaleParameters.First(x => x.Preset == ScalingPreset).Paras;

        Scale(paras);
    }

    void Scale(ScaleParas paras)
    {
        float dpi = Settings.DPI;

        int width = UnityEngine.Screen.width;
        int height = UnityEngine.Screen.height;

        if (height > width)
        {
            // The screen is still portrait, so the whole scale is retried next frame instead of
            // using swapped dimensions.
            General.NextFrame(this, Scale);
            return;
        }

        if (dpi == 0)
            dpi = 96;
        // Screen size in inches; for example 1920x1080 at 400 DPI gives 4.8 by 2.7 inches and a
        // diagonal of about 5.51.
        float actWidth = width / dpi;
        float actHeight = height / dpi;

        float diag = Mathf.Sqrt(actWidth * actWidth + actHeight * actHeight);

        float cw = actWidth / 2; //center width position
        float qw = actWidth / 4; // position cw for left right
        float d = 0;
        float l = d;
        float r = cw;
        float cards1 = cw;
        float lh = actHeight;
        float ld = 0;


        if (paras.Mode == ScaleParas.ScaleMode.IPDAndLensPos || paras.Mode == ScaleParas.ScaleMode.IPDOnly)
        {
            // get actual inch distance from cm
            float iInch = paras.IPD * CmToInch;
            // Get from inch distance to eye screen position
            // - 1/2 
            float dpdo = cw - iInch / 2;
            // + 1/2
            float dpdn = cw + iInch / 2;
            // If the eye centres sit inside the quarter marks, each viewport is IPD wide and the
            // two meet at the centre; otherwise the width is limited so the left one starts at the
            // edge. With 6.4 cm on the screen above: iInch about 2.52, dpdo 1.14 is not above 1.2,
            // so cards1 becomes 2.28, l 0 and r 2.52.
            if (dpdo > qw)
                cards1 = iInch;
            else
                cards1 = dpdo * 2;
            d = dpdo - cards1 / 2;
            l = d;
            r = dpdn - cards1 / 2;
        }


        if (paras.Mode == ScaleParas.ScaleMode.IPDAndLensPos || paras.Mode == ScaleParas.ScaleMode.LensOnly)
        {
            // Distance from top to lens middle
            float ldi = paras.lensYPos * CmToInch;
            // double value makes distance from top to lower edge

            if (ldi * 2 > actHeight)
            {
                // The lens sits below mid-height, so the height is limited by the distance to the
                // lower edge. With lensYPos 3.5 cm and 2.7 inches of height: ldi 1.378, lh 2.644
                // and ld about 0.056.
                lh = (actHeight - ldi) * 2;
            }
            else
            {
                lh = ldi * 2;
            }
            // Distance from top to start of draw element
            ld = ldi - lh / 2;
        }


        // IF smaller than 4,95"
        if (diag < 4.95f)
        {
            // Screens with a diagonal under 4.95 inches ignore the computed layout and simply
            // split the view into two halves.
            Left.rect = new Rect(0f, 0f, 0.5f, 1);
            Right.rect = new Rect(0.5f, 0f, 0.5f, 1);

        }
        else
        {
            Left.pixelRect = new Rect(l * dpi, ld * dpi, cards1 * dpi, lh * dpi);
            Right.pixelRect = new Rect(r * dpi, ld * dpi, cards1 * dpi, lh * dpi);
        }

        SetVROneScripts();
    }

    void SetVROneScripts()
    {
        bool vrOne = ScalingPreset == CBScalingPreset.VROne;
        var vrOneDists = GetComponentsInChildren<VROne.VROneSDKLUTDistortion>();
        foreach (var vrOneDist in vrOneDists)
        {
            vrOneDist.enabled = vrOne && VROneDistortion;
            if (vrOne && VROneDistortion)
                vrOneDist.isMirrored = vrOneDist.gameObject.name.Contains("right");
        }
        var vrOneVFX = GetComponentsInChildren<VROne.VROneSDKEye>();
        foreach (var vrOneVFX_ in vrOneVFX)
        {
            vrOneVFX_.enabled = vrOne;
        }
        // The cached field of view is read again if it is still zero.
        if (fieldOfViewCardboard == 0)
            GetFov();
        // VROne uses a fixed 85 degrees; every other preset restores the field of view read from
        // the left camera.
        float newFov = vrOne ? 85 : fieldOfViewCardboard;
        Left.fieldOfView = newFov;
        Right.fieldOfView = newFov;

    }



    void GetFov()
    {
        fieldOfViewCardboard = Left.fieldOfView;
    }

    void OnEnable()
    {
        Scale();
    }


    public static Dictionary<CBScalingPreset, string> GetOptions()
    {
        var returnDict = new Dictionary<CBScalingPreset, string>();
        var values = Enum.GetValues(typeof(CBScalingPreset));
        foreach (CBScalingPreset item in values)
        {
            // VROne is left out on devices without GLES3, but always offered in the editor.
            if (item == CBScalingPreset.VROne && !GLES3Support.SupportsGLES3 && !Application.isEditor)
                continue;
            int intVal = (int)item;
            // Display text is looked up with the preset's numeric value as key, for example "10"
            // for VROne.
            string name = Master.Instance.LanguageManager.GetText(intVal.ToString(), string.Empty);
            returnDict.Add(item, name);
        }
        return returnDict;
    }
}
