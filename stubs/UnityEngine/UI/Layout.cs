// Stand-in for the Unity engine: layout, scaling and scrolling components as data holders (no layout is computed).
namespace UnityEngine.UI
{
    public class LayoutElement : MonoBehaviour
    {
        bool m_IgnoreLayout;
        float m_PreferredWidth = -1f;
        float m_PreferredHeight = -1f;

        public bool ignoreLayout
        {
            get { return m_IgnoreLayout; }
            set { m_IgnoreLayout = value; }
        }

        public float preferredWidth
        {
            get { return m_PreferredWidth; }
            set { m_PreferredWidth = value; }
        }

        public float preferredHeight
        {
            get { return m_PreferredHeight; }
            set { m_PreferredHeight = value; }
        }
    }

    public class AspectRatioFitter : MonoBehaviour
    {
        public enum AspectMode
        {
            None,
            WidthControlsHeight,
            HeightControlsWidth,
            FitInParent,
            EnvelopeParent
        }

        AspectMode m_AspectMode = AspectMode.None;
        float m_AspectRatio = 1f;

        public AspectMode aspectMode
        {
            get { return m_AspectMode; }
            set { m_AspectMode = value; }
        }

        public float aspectRatio
        {
            get { return m_AspectRatio; }
            set { m_AspectRatio = value; }
        }
    }

    public class CanvasScaler : MonoBehaviour
    {
        float m_ScaleFactor = 1f;

        public float scaleFactor
        {
            get { return m_ScaleFactor; }
            set { m_ScaleFactor = Mathf.Max(0.01f, value); }
        }
    }

    /// <summary>
    /// ScrollRect, Mask and the layout groups have empty bodies here; in Unity they scroll, clip
    /// and arrange their children, and none of that happens in this stub.
    /// </summary>
    public class ScrollRect : MonoBehaviour
    {
    }

    public class Mask : MonoBehaviour
    {
    }

    public class VerticalLayoutGroup : MonoBehaviour
    {
    }

    public class HorizontalLayoutGroup : MonoBehaviour
    {
    }
}
