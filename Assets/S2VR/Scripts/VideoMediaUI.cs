using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The video controls of single screen mode: play state, progress slider and auto proceed indicator.
/// Shown while a video is loaded in single screen mode; while playing they fade out after a while unless locked
/// (paused, scrubbing), a touch on the screen brings them back.
/// </summary>
public class VideoMediaUI : MonoBehaviour
{
    #region Unity Inspector
    [SerializeField]
    private CanvasGroup controlsCanvasGroup;    // the panel holding the controls
    [SerializeField]
    private Image progressSlider;               // filled image, fillAmount = position / length
    [SerializeField]
    private GameObject playIcon;                // shown when the video does not play
    [SerializeField]
    private GameObject pauseIcon;               // shown while the video plays
    [SerializeField]
    private GameObject autoProceedIcon;         // shown when the next content follows at the end of the video
    [SerializeField]
    private float fadeTime = 0.5f;
    [SerializeField]
    private float hideDelay = 3f;
    #endregion

    private VideoManager parent;

    private bool isActive;                      // a video is loaded
    private bool isShown;
    private bool isLocked;
    private float hideTimer;
    private int sliderLength = 1;
    private CameraSwitcher.CameraMode cameraMode;
    private MediaPlayerCtrl.MEDIAPLAYER_STATE playerState = MediaPlayerCtrl.MEDIAPLAYER_STATE.NOT_READY;

    #region Properties
    /// <summary>
    /// Position in the video (ms) the slider points at
    /// </summary>
    public int CurrentSliderPosition
    {
        // Slider fill times the video length in ms: a fillAmount of 0.25 with a length of 120000
        // gives 30000.
        get { return Mathf.RoundToInt(progressSlider.fillAmount * sliderLength); }
    }

    private bool IsDisplayed
    {
        // Loaded and in single screen mode; in any other case the controls stay hidden.
        get { return isActive && cameraMode == CameraSwitcher.CameraMode.SingleScreen; }
    }
    #endregion

    #region Setup
    public void SetParent(VideoManager videoManager)
    {
        parent = videoManager;
    }

    /// <summary>
    /// Enable the controls when a video is loaded, disable them when it is unloaded
    /// </summary>
    /// <param name="active">A video is loaded</param>
    /// <param name="instant">Show without fading in</param>
    public void SetActive(bool active, bool instant = false)
    {
        isActive = active;
        // Each load or unload starts unlocked.
        isLocked = false;

        SetPanelActive(CameraSwitcher.CurrentCameraMode);

        if (!IsDisplayed)
            InstantHide();
        else if (instant)
            InstantShow();
        else
            TransitionShow();
    }

    /// <summary>
    /// The controls are for single screen only, in duo screen (Cardboard) the video is controlled by tapping
    /// </summary>
    public void DisplayUIForCameraMode(CameraSwitcher.CameraMode mode)
    {
        SetPanelActive(mode);

        if (IsDisplayed)
            InstantShow();
        else
            InstantHide();
    }

    void SetPanelActive(CameraSwitcher.CameraMode mode)
    {
        cameraMode = mode;
        controlsCanvasGroup.gameObject.SetActive(IsDisplayed);
    }

    public void SetAutoProceed(bool autoProceed)
    {
        if (autoProceedIcon != null)
            autoProceedIcon.SetActive(autoProceed);
    }
    #endregion

    #region Show / Hide
    public void InstantShow()
    {
        if (!IsDisplayed)
            return;

        isShown = true;
        hideTimer = hideDelay;
        controlsCanvasGroup.SetActive(true);
    }

    public void InstantHide()
    {
        isShown = false;
        controlsCanvasGroup.SetActive(false);
        // The panel object stays active only while the controls can be displayed.
        controlsCanvasGroup.gameObject.SetActive(IsDisplayed);
    }

    public void TransitionShow()
    {
        if (!IsDisplayed)
            return;

        isShown = true;
        hideTimer = hideDelay;
        // Only the targets change here; Update fades the alpha. Input is enabled at once, so the
        // controls react while still fading in.
        controlsCanvasGroup.interactable = true;
        controlsCanvasGroup.blocksRaycasts = true;
    }

    void TransitionHide()
    {
        isShown = false;
        // Input is cut at once, so the fading controls take no taps.
        controlsCanvasGroup.interactable = false;
        controlsCanvasGroup.blocksRaycasts = false;
    }

    /// <summary>
    /// Keep the controls visible (paused, scrubbing)
    /// </summary>
    public void Lock()
    {
        isLocked = true;
    }

    /// <summary>
    /// Let the controls fade out again after a while
    /// </summary>
    public void Unlock()
    {
        isLocked = false;
        // The full hide delay starts over from the moment of unlocking.
        hideTimer = hideDelay;
    }
    #endregion

    #region Progress
    /// <summary>
    /// Set the length (ms) of the loaded video and start the slider at its beginning
    /// </summary>
    public void SetProgressSliderValues(int length)
    {
        // Kept at least 1, so a length of 0 or less still gives a usable slider.
        sliderLength = Mathf.Max(length, 1);
        progressSlider.fillAmount = 0;
    }

    /// <summary>
    /// Follow the pointer while it holds the slider
    /// </summary>
    public void UpdateProgressSlider()
    {
        RectTransform sliderTransform = progressSlider.rectTransform;
        Vector2 localPoint;

        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(sliderTransform, Input.mousePosition, null, out localPoint))
            return;

        if (sliderTransform.sizeDelta.x == 0)
            return;

        // The local point is measured from the pivot, so adding the pivot maps it from the left
        // edge. With a width of 400, a pivot of 0.5 and an x of -100, that gives 0.25.
        progressSlider.fillAmount = Mathf.Clamp(sliderTransform.pivot.x + localPoint.x / sliderTransform.sizeDelta.x, 0f, 1f);
    }

    /// <summary>
    /// Show the position of the video
    /// </summary>
    public void UpdateProgressSlider(int position, int length)
    {
        // An unknown length keeps the previous slider state.
        if (length <= 0)
            return;

        sliderLength = length;
        progressSlider.fillAmount = Mathf.Clamp((float)position / length, 0f, 1f);
    }
    #endregion

    public void OnSwitchState(MediaPlayerCtrl.MEDIAPLAYER_STATE state)
    {
        playerState = state;

        // Keep the controls on screen at the end, to replay or go on
        if (state == MediaPlayerCtrl.MEDIAPLAYER_STATE.END)
        {
            // At the end, the controls are kept on screen to replay or go on.
            TransitionShow();
            Lock();
        }

        UpdatePlayState();
    }

    void UpdatePlayState()
    {
        // Both the manager and the player must report playing before the pause icon shows.
        bool playing = parent != null && parent.IsPlaying && playerState == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING;

        if (playIcon != null)
            playIcon.SetActive(!playing);
        if (pauseIcon != null)
            pauseIcon.SetActive(playing);
    }

    void Update()
    {
        if (!IsDisplayed)
            return;

        UpdatePlayState();

        // A touch on the screen brings the controls back
        if (Input.touchCount > 0 || Input.GetMouseButton(0))
        {
            if (!isShown)
                TransitionShow();
            else
                hideTimer = hideDelay;
        }
        else if (isShown && !isLocked && parent != null && parent.IsPlaying)
        {
            hideTimer -= Time.deltaTime;

            if (hideTimer <= 0)
                TransitionHide();
        }

        // Fade towards the shown or hidden state
        float targetAlpha = isShown ? 1f : 0f;
        if (controlsCanvasGroup.alpha != targetAlpha)
        {
            // The fade covers the full range in fadeTime seconds: 0.5 s at 60 fps is about 0.033
            // per frame. The Min and Max keep alpha within 0 and 1.
            float step = Time.deltaTime / fadeTime;
            controlsCanvasGroup.alpha = isShown ? Mathf.Min(controlsCanvasGroup.alpha + step, 1f) : Mathf.Max(controlsCanvasGroup.alpha - step, 0f);
        }
    }
}
