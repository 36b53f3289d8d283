/*
 * Drives the loading overlay. It fades the description text and a black image using CrossFadeAlpha
 * over 0.6 seconds, shows a fill circle with a percentage, and sets the canvas's event camera.
 * FadeBlackScreen numbers each call, so a newer fade stops an older coroutine before its follow-up
 * steps.
 */
using System;
using System.Collections;
using Lanneza;
using UnityEngine;
using UnityEngine.UI;

public class VRLoadingScreen : MonoBehaviour
{
    [Header("Objects")]
    public GameObject ParentObject;
    public Canvas UICanvas;

    [Header("Loading Circle")]
    public Image LoadingCircleImage;

    public Text LoadingProgressText;

    [Header("Black Loading Screen")]
    public Image BlackLoadingImage;

    [Header("Description Text")]
    public Text DescriptionText;

    private const float FullAlpha = 1f;
    private const float ZeroAlpha = 0f;
    private const float AnimationTime = 0.6f;
    
    private int blackScreenAnimID = 0;

    /// <summary>
    /// The text first snaps to its start alpha, so every call fades from fully hidden or fully
    /// shown, whatever the current alpha.
    /// </summary>
    public void FadeDescription(bool fadeIn)
    {
        float targetAlpha = fadeIn ? FullAlpha : ZeroAlpha;
        var startAlpha = fadeIn ? ZeroAlpha : FullAlpha;

        DescriptionText.canvasRenderer.SetAlpha(startAlpha);
        DescriptionText.CrossFadeAlpha(targetAlpha, AnimationTime, false);
    }

    public IEnumerator FadeBlackScreen(bool fadeIn)
    {
        float targetAlpha = fadeIn ? FullAlpha : ZeroAlpha;
        var startAlpha = fadeIn ? ZeroAlpha : FullAlpha;

        // Each call takes a new id. A coroutine whose id is no longer current ends early, so an
        // older fade-out cannot deactivate the image after a newer fade-in has started.
        blackScreenAnimID++;
        var currentID = blackScreenAnimID;

        BlackLoadingImage.canvasRenderer.SetAlpha(startAlpha);
        BlackLoadingImage.gameObject.SetActive(true);
        BlackLoadingImage.CrossFadeAlpha(targetAlpha, AnimationTime, false);

        yield return new WaitUntil(() => BlackLoadingImage.canvasRenderer.GetAlpha().Equals(targetAlpha) || (currentID != blackScreenAnimID));

        if (currentID != blackScreenAnimID)
        {
           yield break;
        }

        if (fadeIn)
        {
            // A fade-in holds for another 0.75 seconds before the coroutine ends, and callers that
            // yield on it wait that long as well.
            yield return new WaitForSeconds(0.75f);
        }

        // Only a finished fade-out deactivates the image.
        if (targetAlpha.Equals(ZeroAlpha))
        {
            BlackLoadingImage.gameObject.SetActive(false);
        }
    }

    public void SetBlackScreenZeroAlpha()
    {
        BlackLoadingImage.canvasRenderer.SetAlpha(ZeroAlpha);
    }

    /// <summary>
    /// Returns without touching the circle when the text is missing. The percentage is floored, so
    /// 0.999 shows "99%" and 1 shows "100%".
    /// </summary>
    public void SetProgress(float progress)
    {
        if (LoadingProgressText == null)
        {
            return;
        }
        LoadingCircleImage.fillAmount = progress;
        LoadingProgressText.text = string.Format("{0}%", Mathf.FloorToInt(progress * 100f));
    }

    public void ResetProgress()
    {
        SetProgress(0f);
    }

    public void SetUICamera(Camera eventCamera)
    {
        // The camera is assigned only when it differs from the current one.
        if (UICanvas.worldCamera != eventCamera)
        {
            UICanvas.worldCamera = eventCamera;
        }
    }

    public void SetLoadingCircleActive(bool value)
    {
        if (LoadingCircleImage == null)
        {
            return;
        }

        LoadingCircleImage.gameObject.SetActive(value);
    }

}
