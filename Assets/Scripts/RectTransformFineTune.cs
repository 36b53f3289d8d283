using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <remarks>
/// This has been created in a temporary fashion for the project that the Canvas resizes during the app.
/// It is a temporary debugging tool for the developer before we really have something nice to show.
/// This should - as the name says - fine-tune the possible glitches, bugs or overlaps that may occur during programming.
/// </remarks>
public class RectTransformFineTune : MonoBehaviour
{
    public Text WidthText, YText, TextSizeText, LEyeText, REyeText;
    public List<RectTransform> RectTransformComponents = new List<RectTransform>();

    const string widthString = "Width: ";
    const string yPosString = "Y Position: ";
    const string textSizeString = "Text Size: ";



    /// <summary>
    /// Width and YPosition read the first list entry, so the list needs at least one RectTransform
    /// and every Text field must be assigned before Awake.
    /// </summary>
    public void Awake()
    {
        // Fix strings for this parent
        WidthText.text = widthString + Width;
        YText.text = yPosString + YPosition;
        TextSizeText.text = textSizeString + TextSize;
    }

    /// <summary> Callback from controllerslider </summary>
    /// <param name="value"> Value of the floatslider from ControllerUI.cs </param>
    public void SetWidth(float value)
    {
        // Loop
        foreach (RectTransform rectTrans in RectTransformComponents)
        {
            // sizeDelta returns a copy; changing x has no effect until the vector is assigned back
            // below.
            Vector2 currentSizeDelta = rectTrans.sizeDelta;

            // set to new width
            currentSizeDelta.x = value;

            // Replace old size.
            rectTrans.sizeDelta = currentSizeDelta;
        }

        // Fix strings
        WidthText.text = widthString + Width;
    }

    /// <summary> Getter for Width</summary>
    public float Width
    {
        get
        {
            // Only the first entry is reported; SetWidth gives all entries the same width.
            RectTransform rt = RectTransformComponents[0];
            return rt.sizeDelta.x;
        }
    }

    /// <summary> Callback from controllerslider </summary>
    /// <param name="value"> Value of the floatslider from ControllerUI.cs </param>
    public void SetYPosition(float value)
    {
        // Loop
        foreach (RectTransform rectTrans in RectTransformComponents)
        {
            // anchoredPosition is also a copy and must be written back after editing y.
            Vector2 newPos = rectTrans.anchoredPosition;

            // set to new height
            newPos.y = value;

            rectTrans.anchoredPosition = newPos;
        }

        // Fix strings
        YText.text = yPosString + value;
    }

    /// <summary> Getter for YPosition</summary>
    public float YPosition
    {
        get
        {
            RectTransform rt = RectTransformComponents[0];
            return rt.anchoredPosition.y;
        }
    }

    /// <summary> Sets the new textSize </summary>
    public void SetTextSize(float size)
    {
        // The cast truncates, e.g. 14.9 becomes 14, while the label shows the untruncated 14.9.
        LEyeText.fontSize = (int)size;
        REyeText.fontSize = (int)size;

        // Fix string
        TextSizeText.text = textSizeString + size;
    }

    /// <summary> Getter for TextSize</summary>
    public int TextSize
    {
        get
        {
            // Only the left text is read; SetTextSize keeps both sizes equal.
            return LEyeText.fontSize;
        }
    }
}
