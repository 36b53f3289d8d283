using UnityEngine;
using UnityEngine.UI;

public class HoverableObject : MonoBehaviour
{
    [Header("Legacy Settings")]
    [SerializeField]
    private bool legacyPointer;
    [SerializeField]
    protected RectTransform viewPointerParent;
    [SerializeField]
    RectTransform viewPointer;


    [Header("Other Settings")]
    [SerializeField]
    protected RectTransform parentTransform;

    [SerializeField]
    protected bool hovering;
    [SerializeField]
    protected GameObject progressPanel;
    [SerializeField]
    protected Image progressBar;
    public float waitTime = 2f;
    /// <summary>
    /// The time to block an activate. Basically after activating, user
    /// has "Blocktime" amount of time to active again.
    /// </summary>
    public float blockTime = .25f;
    [SerializeField]
    protected bool disabled = false;

    protected float currentTime;

    protected Vector3 originalPosition;
    protected Vector3 originalRotation;

    public bool LegacyPointer { get { return legacyPointer;} }

    /// <summary>
    /// Starts un-hovered with progress hidden. With legacyPointer set, viewPointerParent must be
    /// assigned.
    /// </summary>
    void Awake()
    {
        HoverEnd();
    }

    protected virtual void Update()
    {
        if (hovering)
        {
            currentTime += Time.deltaTime;
            // Base Activate resets currentTime, so hovering fires again every waitTime. While
            // disabled, time keeps accumulating, so activation happens on the first hovering frame
            // after disabled clears.
            if (currentTime >= waitTime && !disabled)
            {
                Activate(false);
            }
            // If has progressbar, fill it up
            if (progressPanel != null && progressBar != null)
            {
                // Runs after Activate, so on the activation frame the panel is shown again with
                // the reset fill.
                if (!disabled)
                {
                    SetProgress();
                }
                else if (disabled && progressPanel.activeSelf)
                {
                    progressPanel.SetActive(false);
                    ResetProgress();
                }
            }
        }
        else if (progressPanel != null && progressPanel.activeSelf)
        {
            progressPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Update the position of the viewPointer.
    /// </summary>
    /// <param name="cam">The camera were viewing from</param>
    /// <param name="hit"> The raycast hit it's performing</param>
    public void UpdateViewPointer(Camera cam, RaycastHit hit)
    {
        // From https://forum.unity.com/threads/how-to-convert-screen-position-to-recttransform-anchoredposition.425722/#post-2752280
        // Store screen coordinates of floating object
        var vp = cam.WorldToScreenPoint(hit.point);

        // store the normalized screen coordinates of the
        // parent element for later calculations

        Vector2 normalizedLocalPoint;
        // Calculate the coordinates from 0 - 1, with this the ray should be able to scale with any resolution and aspect ratio.
        // normalizedLocalPoint will be from 0 - 1 with (0.5,0.5) being in the center of the screen.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(viewPointerParent, vp, cam, out normalizedLocalPoint);
        Vector2 parentSizeDelta = parentTransform.sizeDelta;

        // Local point to 0-1 anchor. With a parent size of (800,600) and a local point of
        // (200,-150), the anchor is (0.75,0.25). A zero size gives a non-finite anchor.
        var temp = new Vector2(.5f + normalizedLocalPoint.x / Mathf.Abs(parentSizeDelta.x),
            .5f + normalizedLocalPoint.y / Mathf.Abs(parentSizeDelta.y));

        // Equal min and max anchors pin the pointer to one spot in the parent.
        viewPointer.anchorMin = viewPointer.anchorMax = temp;
    }

    public virtual void HoverStart()
    {
        hovering = true;

        if (LegacyPointer)
            viewPointerParent.gameObject.SetActive(true);
    }

    public virtual void HoverEnd()
    {
        hovering = false;
        currentTime = 0;
        if (progressPanel != null)
        {
            progressPanel.SetActive(false);
        }
        if (LegacyPointer)
            viewPointerParent.gameObject.SetActive(false);
    }

    public virtual void Activate(bool onTap)
    {
        currentTime = 0f;
        if (progressPanel != null)
        {
            progressPanel.SetActive(false);
        }
    }

    void SetProgress()
    {
        if (!progressPanel.activeSelf)
        {
            progressPanel.SetActive(true);
        }
        float progress = currentTime / waitTime;
        progressBar.fillAmount = progress;
    }

    void ResetProgress()
    {
        progressBar.fillAmount = 0;
    }

    /// <summary>
    /// A re-enabled object counts from zero and is no longer disabled. hovering is left unchanged.
    /// </summary>
    void OnDisable()
    {
        disabled = false;
        currentTime = 0;
    }
}
