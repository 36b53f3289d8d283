/*
 * Plays a local video file through a MediaPlayerCtrl component and, when enabled and available,
 * sends sound through a TBE spatial-audio decoder kept in step with the video by an external
 * clock. Load is a coroutine that creates the player, subscribes the error, magnet and
 * camera-switch handlers, and waits for the first frame; Unload reverses this and destroys the
 * component. Each frame, Update pushes the playback position to the progress slider, the decoder
 * and the subtitles. It also reacts to player state changes, which with auto-proceed can restart
 * the video or move to the next panorama.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class VideoManager : Manager<VideoManager>
{
    [SerializeField]
    private VideoMediaUI VideoMediaUI;

    [SerializeField]
    private MeshRenderer[] targetRenderer;
    MediaPlayerCtrl mpc;
    /// <summary>
    /// Static, so the mute choice carries over to every later load.
    /// </summary>
    static bool muted = false;
    bool pointerHeld = false;

    public TBE.TBSpatDecoder decoder;
    /// <summary>
    /// Becomes TB_NO_ERROR only after a spatial audio file loaded; it decides the volume routing
    /// and whether Update drives the decoder clock.
    /// </summary>
    TBE.TBError decoderStatus = TBE.TBError.TB_NOT_INITIALISED;

    public bool Activated { get; private set; }
    /// <summary>
    /// Outside an activated video the position reads 0 and VideoLength reads 1; the setter seeks
    /// without that check.
    /// </summary>
    public int CurrentPosition
    {
        get { return (Activated ? mpc.GetSeekPosition() : 0); }
        set { mpc.SeekTo(value); }
    }
    public int VideoLength { get { return (Activated ? mpc.GetDuration() : 1); } }



    string _localVideoPath;
    string _localAudioPath;

    bool usingStereoVideo;

    bool autoProceed = false;


    MediaPlayerCtrl.MEDIAPLAYER_STATE previousState;

    public IEnumerator Load(string localVideoPath, bool stereoVideo, string localAudioPath = "")
    {


        bool UseTBAudio = !string.IsNullOrEmpty(localAudioPath);

        usingStereoVideo = stereoVideo;
        _localAudioPath = localAudioPath;
        _localVideoPath = localVideoPath;

        SetupMediaControllerComponent();

        mpc.OnVideoError += HandleError;

        MagnetSensor.OnMagnetPull += PlayPause;
        CameraSwitcher.OnSwitch += VideoMediaUI.DisplayUIForCameraMode;


        bool firstFrameReady = false;
        mpc.OnVideoFirstFrameReady += () => firstFrameReady = true;
        mpc.Load("file:///" + localVideoPath);

        decoderStatus = TBE.TBError.TB_NOT_INITIALISED;
        // Spatial audio is tried only when the setting is on and an audio path was given; a file
        // the decoder rejects is deleted from the cache, and playback falls back to the video's
        // own sound.
        if (Settings.UseThreeDSound && UseTBAudio)
        {
            decoderStatus = decoder.loadAssetFromPath(localAudioPath);

            if (decoderStatus != TBE.TBError.TB_NO_ERROR)
            {
                Debug.LogError("TB Decoder Error: " + decoderStatus);
                Manager<Cache>.Instance.DeleteFile(localAudioPath);
            }
        }

        // Loops one frame at a time until the first frame is ready or the player has been
        // released.
        while (!firstFrameReady && mpc != null)
            yield return null;
        if (mpc == null) // HandleError unloaded the player
            yield break;

        VideoMediaUI.SetActive(true, true);
        
        VideoMediaUI.SetProgressSliderValues(VideoLength);

        Activated = true;

        // Exactly one source is audible. When muted, both are silent. With a loaded spatial track,
        // the decoder plays at 1 and the video at 0. Otherwise the video plays at 1 and the
        // decoder at 0.
        mpc.SetVolume(muted ? 0.0f : (Settings.UseThreeDSound && decoderStatus == TBE.TBError.TB_NO_ERROR) ? 0.0f : 1.0f);
        decoder.volume = muted ? 0.0f : (Settings.UseThreeDSound && decoderStatus == TBE.TBError.TB_NO_ERROR) ? 1.0f: 0.0f;

        if (stereoVideo)
            Manager<UVChanger>.Instance.StereoUV();

        IsPlaying = true;
        Play();
    }

    public void Mute()
    {
        muted = !muted;

        mpc.SetVolume(muted ? 0.0f : (Settings.UseThreeDSound && decoderStatus == TBE.TBError.TB_NO_ERROR) ? 0.0f : 1.0f);
        decoder.volume = muted ? 0.0f : (Settings.UseThreeDSound && decoderStatus == TBE.TBError.TB_NO_ERROR) ? 1.0f : 0.0f;
    }

    public void Pause()
    {
        mpc.Pause();
        if (decoder.playState != TBE.TBPlayState.TB_STATE_INVALID)
        {
            decoder.pause();
        }
        IsPlaying = false;

    }
    public void Play()
    {
        if (!Activated) return;

        mpc.Play();
        if (decoder.playState != TBE.TBPlayState.TB_STATE_INVALID)
        {
            decoder.play();
        }

        IsPlaying = true;

    }

    public static void SetMute(bool value)
    {
        muted = value;
    }

    public void Stop()
    {
        // Stop is sent to the player only while it is playing; the decoder is stopped and the
        // subtitles cleared in every case.
        if (mpc.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING)
            mpc.Stop();

        decoder.stop();

        Manager<SubtitleManager>.Instance.ClearSubtitle();
        IsPlaying = false;

    }

    public void Unload()
    {
        // Does nothing before activation, without a player, or while the player is NOT_READY.
        if (!Activated || mpc == null || mpc.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.NOT_READY)
            return;

        MagnetSensor.OnMagnetPull -= PlayPause;
        mpc.OnVideoError -= HandleError;
        CameraSwitcher.OnSwitch -= VideoMediaUI.DisplayUIForCameraMode;

        Stop();

        if (usingStereoVideo)
            Manager<UVChanger>.Instance.MonoUV();

        VideoMediaUI.SetActive(false);
        mpc.UnLoad();

        // The component is destroyed and mpc nulled, so the next Load adds a fresh
        // MediaPlayerCtrl.
        Destroy(mpc);
        mpc = null;
        Activated = false;
        IsPlaying = false;

    }

    public void Update()
    {
        if (mpc == null) return;

        // While the slider is dragged it receives no position, so the player's position does not
        // overwrite the user's drag.
        if (pointerHeld)
        {
            VideoMediaUI.UpdateProgressSlider();
        }
        else
        {
            VideoMediaUI.UpdateProgressSlider(CurrentPosition, VideoLength);
        }

        //Update Timeline
        if (decoder.playState != TBE.TBPlayState.TB_STATE_INVALID && decoderStatus == TBE.TBError.TB_NO_ERROR)
        {
            decoder.setExternalClockInMs(CurrentPosition);
        }

        //Sync Subtitle
        Manager<SubtitleManager>.Instance.SyncWithVideoManager(CurrentPosition);

        //Update UI and Timeline from VideoState
        MediaPlayerCtrl.MEDIAPLAYER_STATE currentState = mpc.GetCurrentState();
        // The rest runs only on a state transition, once per change.
        if (currentState == previousState) return;

        if (currentState == MediaPlayerCtrl.MEDIAPLAYER_STATE.END)
        {
            decoder.stop();
        }

        VideoMediaUI.OnSwitchState(currentState);
        OnSwitchState(currentState);

        previousState = currentState;
    }


    public bool IsPlaying { get; private set; }

    /// <summary>
    /// Correspond with autoplay script variable
    /// </summary>
    /// <param name="autoproceed"></param>
    public void SetAutoProceed(bool autoproceed)
    {
        autoProceed = autoproceed;
        VideoMediaUI.SetAutoProceed(autoproceed);
    }

    /// <summary>
    /// Shared by the magnet trigger and the UI. Pausing shows and locks the UI. At END the video is
    /// reloaded from the start rather than resumed. In any other state playback continues.
    /// </summary>
    public void PlayPause()
    {
        if (!Activated) return;

        if (mpc.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING)
        {
            VideoMediaUI.TransitionShow();
            VideoMediaUI.Lock();
            Pause();
        }
        else if (mpc.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.END)
        {
            StartCoroutine(Restart());
        }
        else
        {
            VideoMediaUI.Unlock();
            Play();
        }
    }

    public bool IsRestarting { get; private set; }
    /// <summary>
    /// Reloads with the stored paths after a half-second pause; IsRestarting stays true until the
    /// reload finishes and the UI is unlocked.
    /// </summary>
    IEnumerator Restart()
    {
        Unload();
        IsRestarting = true;
        yield return new WaitForSeconds(0.5f); //so we don't start playing the end instantly

        if (!string.IsNullOrEmpty(_localVideoPath))
        {
            yield return StartCoroutine(Load(_localVideoPath, usingStereoVideo, _localAudioPath));

            Play();
        }
        yield return null;

        VideoMediaUI.Unlock();
        IsRestarting = false;
    }


    public void Event_PointerUp(BaseEventData eventData)
    {
        mpc.Play();
        VideoMediaUI.Unlock();
        // Playback resumes and jumps to where the slider was released; clearing pointerHeld lets
        // Update drive the slider again.
        CurrentPosition = VideoMediaUI.CurrentSliderPosition;

        pointerHeld = false;

    }

    public void Event_PointerDown(BaseEventData eventData)
    {
        mpc.Pause();
        VideoMediaUI.InstantShow();
        VideoMediaUI.Lock();
        pointerHeld = true;

    }


    /// <summary>
    /// Acts only with auto-proceed on and only at END: a tile linked to itself replays, and every
    /// other case advances to the next panorama.
    /// </summary>
    void OnSwitchState(MediaPlayerCtrl.MEDIAPLAYER_STATE state)
    {
        if (!autoProceed) return;

        if (state != MediaPlayerCtrl.MEDIAPLAYER_STATE.END) return;

        if (ShouldReplay())
        {
            StartCoroutine(Restart());
            return;
        }

        Manager<PanoramaManager>.Instance.NextPanorama(); //Go next


    }

    bool ShouldReplay()
    {
        if (!autoProceed) return false;


        //Curr
        VRContentTile currentTile = Manager<PanoramaManager>.Instance.CurrentTile as VRContentTile; //Only the vrtile case is valid here to trigger a replay. 
        if (currentTile == null) return false;

        //Next
        VRContentTile nextTile = Master.Instance.TileManager.GetNextTile(currentTile) as VRContentTile; //Will return null if no next tile exists or next tile is not a vrtile.
        if (nextTile == null) return false;


        //Replay video if the tile is looped to itself
        return nextTile == currentTile;

    }



    public override void InitializeOnAwake()
    {
        // rewire the tb renderer to use external sync
        decoder.loadTriggerType = TBE.TriggerType.None;
        decoder.playTriggerType = TBE.TriggerType.None;
        decoder.syncMode = TBE.TBSyncMode.TB_SYNC_EXTERNAL;

        // The UI starts hidden and mirrors the current auto-proceed setting.
        VideoMediaUI.SetParent(this);
        VideoMediaUI.InstantHide();
        
        VideoMediaUI.SetAutoProceed(autoProceed);

    }

    private void HandleError(MediaPlayerCtrl.MEDIAPLAYER_ERROR errorCode, MediaPlayerCtrl.MEDIAPLAYER_ERROR errorCodeExtra)
    {
        Debug.Log(string.Format("Video Error:\n{0} ({1})", errorCode, errorCodeExtra));

        // Returns the app to menu mode and clears the panorama before releasing the player.
        Manager<PanoramaManager>.Instance.RevertMode();
        Manager<MainUI>.Instance.MenuMode();
        Manager<PanoramaManager>.Instance.ClearPanorama();

        Activated = true; // loaded far enough for Unload to release the player and the listeners
        Stop();
        Unload();

        ErrorWindow.CreateErrorWindow("Error while playing video", "Try selecting a lower quality from the Settings menu.", WindowManager.Instance.GenerateUniqueWindowID());

    }

    void SetupMediaControllerComponent()
    {
        if (mpc != null)
        {
            Debug.Log("MediaPlayerCtrl component already exists, not reinstantiating");
            return;
        }

        // Reuses a MediaPlayerCtrl already on the object before adding one; autoplay is on,
        // looping is off, and frames are drawn into the target renderers.
        mpc = gameObject.GetComponent<MediaPlayerCtrl>() ?? gameObject.AddComponent<MediaPlayerCtrl>();

        mpc.m_bAutoPlay = true;
        mpc.m_bLoop = false;
        mpc.rendererTargetList = targetRenderer;
    }

}
