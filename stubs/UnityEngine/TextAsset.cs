// Stand-in for the Unity engine: a text asset.
namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's TextAsset, this stub has no bytes.
    /// </summary>
    public class TextAsset : Object
    {
        readonly string m_Text;

        public TextAsset(string text)
        {
            m_Text = text ?? "";
        }

        public string text
        {
            get { return m_Text; }
        }
    }
}
