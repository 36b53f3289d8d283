/*
 * A gaze-activated hotspot that passes its dwell activation on to a UI button's click handlers.
 * Each frame it copies the manager's isSwitching flag into the button, its collider and the
 * inherited disabled flag. Home runs a fade-to-black sequence through two one-shot event handlers.
 * LoadHome runs after the fade-in and AfterLoadingHome after the fade-out, which finally clears
 * isSwitching.
 */
using UnityEngine;

using UnityEngine.UI;

using ZenvoDex.Analytics;

public class PanoramaSwitch : HoverableObject
{
    public SwitchType type;

    public enum SwitchType { Next, Previous, Home }

    const string DownloadsInProgress = "\n<b>Other downloads in progress</b>";

    BoxCollider boxCollider;

    [SerializeField]
    UnityEngine.UI.Button activationButton;
    public Text DescriptionText;

    public VRContentTile TargetTile;

    VRLoadingScreenManager vrLoadingManager;

    public void Awake()
    {
        boxCollider = gameObject.GetComponent<BoxCollider>();
        // When nothing is assigned in the inspector, it falls back to the first Button found on
        // this object or its children.
        if (activationButton == null)
            activationButton = GetComponentInChildren<UnityEngine.UI.Button>();

        if(activationButton == null)
            Debug.LogError("No Button found in this PanoramaSwitch: " + transform.parent.name + "/" + gameObject.name);
    }

    public void Start()
    {
        vrLoadingManager = Manager<VRLoadingScreenManager>.Instance;
    }

    protected override void Update()
    {
        base.Update();
        SetInteraction(!Manager<PanoramaManager>.Instance.isSwitching);
    }

    /// <summary>
    /// Turning the collider off keeps ViewCheck's ray from hitting the switch. Setting disabled
    /// stops the base dwell timer from activating it and hides its progress bar.
    /// </summary>
    void SetInteraction(bool value)
    {
        if (activationButton == null)
            return;

        activationButton.interactable = value;
        boxCollider.enabled = value;

        disabled = !value;
    }

    /// <summary>
    /// The base call resets the dwell timer first, so the click invoked here does not fire again on
    /// the next frame.
    /// </summary>
    public override void Activate(bool onTap)
    {
        base.Activate(onTap);
        activationButton.onClick.Invoke();
    }

    public void NextPanorama()
    {
        Manager<AnalyticsManager>.Instance.VRImageEnd(ImageExitMode.NextHotspot);

        Manager<PanoramaManager>.Instance.NextPanorama();
    }

    public void PreviousPanorama()
    {
        Manager<AnalyticsManager>.Instance.VRImageEnd(ImageExitMode.PrevHotspot);

        Manager<PanoramaManager>.Instance.PreviousPanorama();
    }

    public void Home()
    {
        if (Manager<PanoramaManager>.Instance.isSwitching)
            return;
        Manager<AnalyticsManager>.Instance.VRImageEnd(ImageExitMode.MainMenuHotspot);

        // Because every switch's Update reads this flag, setting it disables all switches and
        // blocks repeated Home calls until AfterLoadingHome clears it.
        Manager<PanoramaManager>.Instance.isSwitching = true;

        vrLoadingManager.SetDescription("Home");
        vrLoadingManager.SetParentActive(true);
        vrLoadingManager.SetMainUILoadingScreenActive(false);
        Master.Instance.StartCoroutine(vrLoadingManager.FadeBlackScreen(true));

        VRLoadingScreenManager.OnFadeInBlackScreenFinished += LoadHome;
    }

    void LoadHome()
    {
        VRLoadingScreenManager.OnFadeInBlackScreenFinished -= LoadHome;
        Manager<ObjectBrowser>.Instance.Home();
        SoundEngine.Instance.StopClip();
        SoundEngine.Instance.ClearPrevious();

        VRLoadingScreenManager.OnFadeOutBlackScreenFinished += AfterLoadingHome;
        // The coroutine runs on Master's instance, so it is not stopped if this switch's object is
        // disabled or destroyed during the load.
        Master.Instance.StartCoroutine(vrLoadingManager.FadeBlackScreen(false));
    }

    void AfterLoadingHome()
    {
        VRLoadingScreenManager.OnFadeOutBlackScreenFinished -= AfterLoadingHome;
        vrLoadingManager.SetParentActive(false);
        Manager<PanoramaManager>.Instance.isSwitching = false;
    }
}
