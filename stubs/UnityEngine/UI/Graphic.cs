// Stand-in for the Unity engine: UI graphics (Graphic, Text, Image, RawImage) as data, with alpha cross-fades on the frame clock.
namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        Color m_Color = Color.white;
        CanvasRenderer m_CanvasRenderer;

        bool m_Fading;
        float m_FadeFrom;
        float m_FadeTo;
        float m_FadeDuration;
        float m_FadeElapsed;
        bool m_FadeIgnoresTimeScale;

        /// <summary>
        /// The setter only stores the colour, whereas Unity's Graphic.color setter also marks the
        /// graphic's vertices dirty so that it is redrawn.
        /// </summary>
        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform ?? GetComponent<RectTransform>(); }
        }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                if (m_CanvasRenderer == null)
                {
                    m_CanvasRenderer = GetComponent<CanvasRenderer>();
                    if (m_CanvasRenderer == null)
                        m_CanvasRenderer = gameObject.AddComponent<CanvasRenderer>();
                }
                return m_CanvasRenderer;
            }
        }

        /// <summary>
        /// Fades the canvas renderer's alpha to alpha over duration seconds of frame time, landing exactly on alpha.
        /// On an inactive object, or with no duration, the alpha is set at once.
        /// </summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            m_Fading = false;
            float current = canvasRenderer.GetAlpha();
            if (current == alpha)
                return;
            if (duration <= 0f || !gameObject.activeInHierarchy)
            {
                canvasRenderer.SetAlpha(alpha);
                return;
            }
            m_FadeFrom = current;
            m_FadeTo = alpha;
            m_FadeDuration = duration;
            m_FadeElapsed = 0f;
            m_FadeIgnoresTimeScale = ignoreTimeScale;
            m_Fading = true;
        }

        protected internal override void EngineTick()
        {
            if (!m_Fading)
                return;
            m_FadeElapsed += m_FadeIgnoresTimeScale && Time.timeScale > 0f ? Time.deltaTime / Time.timeScale : Time.deltaTime;
            if (m_FadeElapsed >= m_FadeDuration)
            {
                m_Fading = false;
                canvasRenderer.SetAlpha(m_FadeTo);
                return;
            }
            canvasRenderer.SetAlpha(Mathf.Lerp(m_FadeFrom, m_FadeTo, m_FadeElapsed / m_FadeDuration));
        }
    }

    public class Text : Graphic
    {
        string m_Text = "";
        int m_FontSize = 14;
        TextGenerator m_TextCache;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set { m_FontSize = value; }
        }

        public TextGenerator cachedTextGenerator
        {
            get
            {
                if (m_TextCache == null)
                    m_TextCache = new TextGenerator(() => m_Text);
                return m_TextCache;
            }
        }
    }

    public class Image : Graphic
    {
        public enum Type
        {
            Simple = 0,
            Sliced = 1,
            Tiled = 2,
            Filled = 3
        }

        Sprite m_Sprite;
        Type m_Type = Type.Simple;
        float m_FillAmount = 1f;
        bool m_FillClockwise = true;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public Type type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }

        public bool fillClockwise
        {
            get { return m_FillClockwise; }
            set { m_FillClockwise = value; }
        }
    }

    public class RawImage : Graphic
    {
        Texture m_Texture;
        Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture
        {
            get { return m_Texture; }
            set { m_Texture = value; }
        }

        public Rect uvRect
        {
            get { return m_UVRect; }
            set { m_UVRect = value; }
        }
    }
}
