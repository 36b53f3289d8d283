/*
 * Cross-fades two overlapping images on a repeating timer. Each frame, Update first makes both
 * images' rects match and marks the component ready, then counts time while no fade is running.
 * Once SwitchTime is reached, a coroutine fades one image out and the other in over 1.5 seconds
 * and restarts the count. When the component is disabled, the images snap to the end state of the
 * last fade and the timer resets.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ImageFadeSwitch : MonoBehaviour
{
    /// <summary>
    /// Image1 and Image2 must both be assigned, or Awake removes the component.
    /// </summary>
    public Image Image1;
    /// <summary>
    /// Decides which image's rect is copied onto the other in CheckImageSize.
    /// </summary>
    LayoutElement imageLayout1;
    public Image Image2;
    /// <summary>
    /// Seconds to wait between fades, counted only while no fade is running.
    /// </summary>
    public float SwitchTime;

    float currentTime;
    bool readyToFade;
    bool isFading;

    #region CustomImage

    /// <summary>
    /// The image made opaque by the latest fade, or null before any fade has started; Reset uses it
    /// to choose the final state.
    /// </summary>
    Image IsFadingTo;

    #endregion

    #region Unity

    public void Awake()
    {
        // We have to have both not null if not we break the code, so we destroy it then.
        if (Image1 == null || Image2 == null)
        {
            Debug.LogError("Image1 or Image2 was null can't perform fade switching");
            Destroy(this);
            return;
        }

        imageLayout1 = Image1.GetComponent<LayoutElement>();
    }

    public void Update()
    {
        // Check and update image sizes
        CheckImageSize();

        if (readyToFade && !isFading)
        {
            // If we have switchtime fade it.
            if (currentTime >= SwitchTime)
            {
                // StartCoroutine runs the coroutine up to its first yield, so isFading is already
                // true here and the time check below skips this frame.
                StartCoroutine(SwitchFadeImage());
            }
        }

        // Increase time till switch
        if (readyToFade && !isFading)
        {
            currentTime += Time.deltaTime; 
        }
    }

    #endregion

    /// <summary>
    /// The image whose alpha is at or below zero fades in. For example, at time 0.75 the old image
    /// has alpha 0.5 and the new one also 0.5. Both colours are white, so any tint on the images is
    /// overwritten.
    /// </summary>
    IEnumerator SwitchFadeImage ()
    {
        isFading = true;
        var time = 0f;
        var animationTime = 1.5f;

        Image fadeInImage;
        Image fadeOutImage;

        if (Image1.color.a <= 0)
        {
            fadeInImage = Image1;
            fadeOutImage = Image2;
        }
        else
        {
            fadeInImage = Image2;
            fadeOutImage = Image1;
        }

        IsFadingTo = fadeInImage;

        Color fadeOutColor = Color.white;
        Color fadeInColor = Color.white;

        while (time <= animationTime)
        {
            //Fade out the old image
            fadeOutColor.a = 1.0f - (time / animationTime);
            fadeOutImage.color = fadeOutColor;

            // Fade in the new image
            fadeInColor.a = (time / animationTime);
            fadeInImage.color = fadeInColor;

            time += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        // Always hard set alpha value
        fadeOutColor.a = 0;
        fadeOutImage.color = fadeOutColor;
        fadeInColor.a = 1.0f;
        fadeInImage.color = fadeInColor;

        isFading = false;
        // The next switch waits a full SwitchTime after this fade ends.
        currentTime = 0;
    }

    /// <summary>
    /// If the rects differ, the image driven by layout is the source: when Image1 ignores layout,
    /// Image2's values are copied onto Image1. readyToFade ends up true in both cases.
    /// </summary>
    void CheckImageSize ()
    {
        // Make sure the sizes are the same
        if (IsRectTransformEqual(Image1.rectTransform, Image2.rectTransform))
        {
            readyToFade = true;
            return;
        }

        Debug.Log("Rect Transform not equal!\nFixing rectTransforms");

        // Copy sizes from the image that follows the layout to the other one
        if (imageLayout1.ignoreLayout)
        {
            CopyRectTransformInformation(Image2.rectTransform, Image1.rectTransform);
        }
        else
        {
            CopyRectTransformInformation(Image1.rectTransform, Image2.rectTransform);
        }

        readyToFade = true;
    }

    /// <summary>
    /// Only anchors, anchored position and sizeDelta are compared; pivot, rotation and scale are
    /// not.
    /// </summary>
    bool IsRectTransformEqual (RectTransform rectA, RectTransform rectB)
    {
        if (rectA.anchorMin != rectB.anchorMin)
        {
            return false;
        }

        if (rectA.anchorMax != rectB.anchorMax)
        {
            return false;
        }

        if (rectA.anchoredPosition != rectB.anchoredPosition)
        {
            return false;
        }

        if (rectA.sizeDelta != rectB.sizeDelta)
        {
            return false;
        }

        return true;
    }

    void CopyRectTransformInformation (RectTransform from, RectTransform to)
    {
        to.anchorMin = from.anchorMin;
        to.anchorMax = from.anchorMax;
        to.anchoredPosition = from.anchoredPosition;
        to.sizeDelta = from.sizeDelta;
    }

    public void OnDisable ()
    {
        Reset();
    }

    /// <summary>
    /// Disabling in mid-fade jumps straight to the target of that fade. If no fade has run yet,
    /// Image1 is shown and Image2 is hidden.
    /// </summary>
    void Reset ()
    {
        var opaque = new Color(1f, 1f, 1f, 1f);
        var transparent = new Color(1f, 1f, 1f, 0f);

        if (Image1 == null || Image2 == null)
            return;
        if (IsFadingTo == null)
        {
            Image1.color = opaque;
            Image2.color = transparent;
        }
        else if (IsFadingTo == Image1)
        {
            Image1.color = opaque;
            Image2.color = transparent; ;
        }
        else if (IsFadingTo == Image2)
        {
            Image1.color = transparent;
            Image2.color = opaque;
        }

        currentTime = 0;
        readyToFade = true;
        isFading = false;
    }
}
