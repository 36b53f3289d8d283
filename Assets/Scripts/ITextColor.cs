using UnityEngine;
using UnityEngine.UI;

public class ITextColor : MonoBehaviour
{
    public TextColor _TextColor;

    public enum TextColor
    {
        White,
        Black,
        ColorManagerTextColor,
    }

    /// <summary> Initializes this component to the right color </summary>
    public void Start()
    {
        // We need to change the color
        Color updatedColor = new Color();

        // Type switch
        switch (this._TextColor)
        {
            // CASE White
            case TextColor.White:
                updatedColor = Color.white;
                break;
            // CASE Black
            case TextColor.Black:
                updatedColor = Color.black;
                // Alpha prominence
                updatedColor.a = 0.87f; // 255 * 0.87 = ~222
                break;
            case TextColor.ColorManagerTextColor:
                // Read once in Start, so later TextColorChanged events do not update this text.
                updatedColor = Manager<ColorManager>.Instance.TextColor;
                break;
            // Default statement, white makes sense
            default:
                updatedColor = Color.white;
                break;
        }

        // If T, then we have a text component
        // If N, we have a missing referance manager
        Text thisTextComponent = GetComponent<Text>();
        // The color is worked out before the lookup, so a missing Text only logs an error and
        // changes nothing.
        if (thisTextComponent != null)
        {
            thisTextComponent.color = updatedColor;
        }
        else
        {
            Debug.LogError("Text component is not found");
        }
    }
}
