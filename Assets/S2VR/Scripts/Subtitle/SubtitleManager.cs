/*
 * Shows the subtitle for the current video on three UI canvases: one centred for single-screen
 * mode and one per eye for split-screen mode. SetSubtitle loads a Subtitle for a video tile and
 * keeps it only if it parsed. SyncWithVideoManager is then called with the playback position and
 * writes the matching text to all three Text components at once.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SubtitleManager : Manager<SubtitleManager>
{
    [SerializeField]
    private Canvas subtitleCenterCanvas;
    private Text subtitleCenterText;

    [SerializeField]
    private Canvas subtitleLeftEyeCanvas;
    private Text subtitleLeftText;


    [SerializeField]
    private Canvas subtitleRightEyeCanvas;
    private Text subtitleRightText;

    public GameObject SubtitleParent;

    private Subtitle videoSubtitle;

    public override void InitializeOnAwake()
    {
        subtitleCenterText = subtitleCenterCanvas.GetComponentInChildren<Text>();
        subtitleLeftText = subtitleLeftEyeCanvas.GetComponentInChildren<Text>();
        subtitleRightText = subtitleRightEyeCanvas.GetComponentInChildren<Text>();

        ShowSubtitles(false);

    }

    /// <summary>
    /// Uses the cache when present and downloads otherwise; the download fills the cache itself.
    /// Because ClearSubtitle has already nulled videoSubtitle, a subtitle that parsed no entries
    /// leaves it null and the parent is hidden.
    /// </summary>
    public IEnumerator SetSubtitle(VRVideoTile videoTile)
    {
        if (!Settings.UseSubtitles)
        {
            ClearSubtitle();
            ShowSubtitles(false);
            yield break;
        }

        ClearSubtitle();

        Subtitle subtitle = new Subtitle(videoTile.SubtitleWebURL, videoTile.SubtitleLocalURL);

        if (!subtitle.IsCached)
        {
            yield return StartCoroutine(subtitle.DownloadWeb());
        }
        else
        {
            subtitle.DownloadLocal();
            yield return null;
        }

        if (subtitle.IsValid)
        {
            videoSubtitle = subtitle;
        }

        if (videoSubtitle != null)
            ShowSubtitles(true);
        else
            ShowSubtitles(false);


        yield return null;
    }

    public void ClearSubtitle()
    {
        videoSubtitle = null;
        ApplyTextAtMs(string.Empty);
    }

    public void SyncWithVideoManager(int miliseconds)
    {
        // Nothing is written while no subtitle is loaded or the subtitle parent is hidden.
        if (videoSubtitle == null || !SubtitleParent.activeInHierarchy) return;
        ApplyTextAtMs(videoSubtitle.GetTextAtMilliseconds(miliseconds));
    }

    void ApplyTextAtMs(string subtitleText)
    {
        subtitleCenterText.text = subtitleText;
        subtitleLeftText.text = subtitleText;
        subtitleRightText.text = subtitleText;
    }

    public void ShowSubtitles(bool value)
    {
        SubtitleParent.SetActive(value);

        if (value)
            UpdateCameraSet();
    }


    public void UpdateCameraSet()
    {
        // The centre canvas shows only in SingleScreen and the eye canvases only in DuoScreen; in
        // any other mode all three are hidden. In DuoScreen the eye canvases are bound to the
        // current set's left and right cameras.
        subtitleCenterCanvas.gameObject.SetActive(CameraSwitcher.CurrentCameraMode == CameraSwitcher.CameraMode.SingleScreen);
        subtitleLeftEyeCanvas.gameObject.SetActive(CameraSwitcher.CurrentCameraMode == CameraSwitcher.CameraMode.DuoScreen);
        subtitleRightEyeCanvas.gameObject.SetActive(CameraSwitcher.CurrentCameraMode == CameraSwitcher.CameraMode.DuoScreen);

        if (CameraSwitcher.CurrentCameraMode == CameraSwitcher.CameraMode.DuoScreen)
        {
            subtitleLeftEyeCanvas.worldCamera = CameraContainer.Instance.CurrentCameraSet.LeftCamera;
            subtitleRightEyeCanvas.worldCamera = CameraContainer.Instance.CurrentCameraSet.RightCamera;
        }

    }



}
