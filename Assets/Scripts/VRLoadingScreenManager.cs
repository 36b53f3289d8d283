/*
 * Keeps four loading screens (left eye, right eye, centre and main UI) in step. It broadcasts
 * description text, progress, circle visibility, black-screen fades and activation to all of them,
 * and announces fade phases through static events. The eye screens' UI cameras come from camera
 * sets looked up in Start, so the camera-set methods rely on Start having run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class VRLoadingScreenManager : Manager<VRLoadingScreenManager> {

    #region Fields
    public delegate void BlackScreenStart();
    /// <summary>
    /// The events are static, so subscribers attach to the class rather than to a particular
    /// manager instance.
    /// </summary>
    public static event BlackScreenStart OnFadeInBlackScreenStart;
    public delegate void BlackScreenFadeInFinished();
    public static event BlackScreenFadeInFinished OnFadeInBlackScreenFinished;
    public delegate void BlackScreenFinished();
    public static event BlackScreenFinished OnFadeOutBlackScreenFinished;
    public delegate void DescriptionFadeOutFinished();
    public static event DescriptionFadeOutFinished OnDescriptionFadeOut;

    private List<VRLoadingScreen> vrLoadingScreens = new List<VRLoadingScreen>();

    [Header("LoadingScreens")]
    public VRLoadingScreen LeftEyeLoadingScreen;
    public VRLoadingScreen RightEyeLoadingScreen;
    public VRLoadingScreen CenterLoadingScreen;
    public VRLoadingScreen MainUILoadingScreen;


    private CameraHolder vrRendererDuoCamera;
    private CameraHolder objectBrowserDuoCamera;
    #endregion

    #region Methods

    public override void InitializeOnAwake() {
        // Every broadcast method iterates this list, so it has to be filled here before any of
        // them is called.
        vrLoadingScreens.Add(LeftEyeLoadingScreen);
        vrLoadingScreens.Add(RightEyeLoadingScreen);
        vrLoadingScreens.Add(CenterLoadingScreen);
        vrLoadingScreens.Add(MainUILoadingScreen);
    }


    public void Start() {
        vrRendererDuoCamera = CameraContainer.Instance.GetCamholderByName(CameraContainer.VRRendererCameraSet);
        objectBrowserDuoCamera = CameraContainer.Instance.GetCamholderByName(CameraContainer.ObjectBrowserCameraSet);

    }

    public void SetVRRendererUICamera() {
        LeftEyeLoadingScreen.SetUICamera(vrRendererDuoCamera.LeftCamera);
        RightEyeLoadingScreen.SetUICamera(vrRendererDuoCamera.RightCamera);

    }

    public void SetObjectBrowserUICamera() {
        LeftEyeLoadingScreen.SetUICamera(objectBrowserDuoCamera.LeftCamera);
        RightEyeLoadingScreen.SetUICamera(objectBrowserDuoCamera.RightCamera);

    }

    public void SetVRUICamera(Camera left, Camera right) {
        LeftEyeLoadingScreen.SetUICamera(left);
        RightEyeLoadingScreen.SetUICamera(right);
    }

    public void SetCenterUICamera() {
        CenterLoadingScreen.SetUICamera(CameraContainer.Instance.CurrentSingleCameraSet.CenterCamera);
    }

    public void SetCenterUICamera(Camera cam) {
        CenterLoadingScreen.SetUICamera(cam);
    }

    public void SetDescription(string description) {

        vrLoadingScreens.ForEach(x => x.DescriptionText.text = description);

    }

    public void SetLoadingCircleProgress(float value) {
        vrLoadingScreens.ForEach(x => x.SetProgress(value));

    }

    public void SetLoadingCircleVisibility(bool value) {
        vrLoadingScreens.ForEach(x => x.SetLoadingCircleActive(value));
    }

    /// <summary>
    /// Starts the left, right and main UI fades without waiting and yields only on the centre fade,
    /// so the finished events fire when the centre screen completes. The start event fires only for
    /// a fade-in, and the finished event matches the direction.
    /// </summary>
    public IEnumerator FadeBlackScreen(bool fadeIn) {
        if (fadeIn && OnFadeInBlackScreenStart != null)
            OnFadeInBlackScreenStart.Invoke();



        StartCoroutine(LeftEyeLoadingScreen.FadeBlackScreen(fadeIn));

        StartCoroutine(RightEyeLoadingScreen.FadeBlackScreen(fadeIn));

        StartCoroutine(MainUILoadingScreen.FadeBlackScreen(fadeIn));

        yield return StartCoroutine(CenterLoadingScreen.FadeBlackScreen(fadeIn));

        if (!fadeIn && OnFadeOutBlackScreenFinished != null)
            OnFadeOutBlackScreenFinished.Invoke();
        else if (fadeIn && OnFadeInBlackScreenFinished != null)
            OnFadeInBlackScreenFinished.Invoke();

    }

    public void SetBlackScreenZeroAlpha() {
        vrLoadingScreens.ForEach(x => x.SetBlackScreenZeroAlpha());

    }

    /// <summary>
    /// Fading out also starts a wait that raises OnDescriptionFadeOut.
    /// </summary>
    public void FadeDescription(bool fadeIn) {
        vrLoadingScreens.ForEach(x => x.FadeDescription(fadeIn));
        if (!fadeIn)
            StartCoroutine(FadeDescriptionWait());
    }

    public IEnumerator FadeDescriptionWait() {
        // Ends at once when there are no subscribers. Otherwise it waits until every description's
        // alpha is exactly 0, invokes the event, and then removes all subscribers, so each
        // subscription fires at most once.
        if (OnDescriptionFadeOut == null)
            yield break;

        yield return new WaitUntil(() => vrLoadingScreens.TrueForAll(x => x.DescriptionText.canvasRenderer.GetAlpha().Equals(0f)));

        OnDescriptionFadeOut.Invoke();
        OnDescriptionFadeOut = null;

    }


    public void SetParentActive(bool value) {
        vrLoadingScreens.ForEach(x => x.ParentObject.SetActive(value));
    }

    /// <summary>
    /// Only the main UI screen changes; SetParentActive changes all four.
    /// </summary>
    public void SetMainUILoadingScreenActive(bool value) {
        MainUILoadingScreen.ParentObject.SetActive(value);
    }

    #endregion

}
