using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The loader of a hotspot (teleporter or URL button): fills up while the hotspot is looked at and activates once full.
/// Drains back when the hotspot is not looked at anymore.
/// </summary>
public class WarpLoader : MonoBehaviour
{
    #region Unity Inspector
    [SerializeField]
    private Image progressImage;            // filled image showing the progress
    [SerializeField]
    private float loadTime = 2f;            // seconds of looking until activation
    [SerializeField]
    private float drainTime = 0.5f;         // seconds to drain a full loader
    #endregion

    /// <summary>
    /// Invoked when the loader is full or activated directly (Cardboard tap / magnet)
    /// </summary>
    public UnityEvent onActivate = new UnityEvent();

    /// <summary>
    /// Fills up while active, drains while not
    /// </summary>
    public bool active;

    private float progress;                 // 0 (empty) .. 1 (full)

    void Update()
    {
        if (active)
        {
            // With loadTime 2 at 60 fps each frame adds about 0.0083, so the loader is full after
            // about 120 frames.
            progress += Time.deltaTime / loadTime;

            // Activate empties the loader, so staying active starts a new fill and fires again
            // after another loadTime.
            if (progress >= 1f)
            {
                Activate();
                return;
            }

            SetProgressImage();
        }
        else if (progress > 0f)
        {
            // With the default drainTime of 0.5, a full loader empties in half a second, four
            // times faster than the default fill.
            Drain(Time.deltaTime / drainTime);
        }
    }

    /// <summary>
    /// Activate now, without waiting for the loader to fill up
    /// </summary>
    public void Activate()
    {
        // Emptied before invoking, so handlers see progress at zero.
        ResetProgress();

        onActivate.Invoke();
    }

    /// <summary>
    /// Empty the loader
    /// </summary>
    public void ResetProgress()
    {
        progress = 0f;
        SetProgressImage();
    }

    /// <summary>
    /// Take the given part (0..1) off the progress, 1 empties it at once
    /// </summary>
    public void Drain(float amount)
    {
        // The clamp keeps progress in 0..1 for negative or oversized amounts.
        progress = Mathf.Clamp(progress - amount, 0f, 1f);
        SetProgressImage();
    }

    void SetProgressImage()
    {
        if (progressImage != null)
            progressImage.fillAmount = progress;
    }
}
