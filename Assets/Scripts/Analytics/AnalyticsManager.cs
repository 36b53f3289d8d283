/*
 * Sends Unity Analytics custom events, each tagged with the account GUID from Settings: a start
 * event, a repeating ping, camera mode changes, link clicks, VR image starts and ends, view
 * changes and a quit event. Each sender wraps its send in a try/catch that logs instead of
 * throwing. On a NullReferenceException it checks which manager singleton is missing and logs that
 * too. VRImageStart, VRImageEnd and UserChangedView share the current view mode and the last
 * started tile, so a start can close an unfinished image and an end can switch the view back to
 * UI. Start has to run to begin pinging and to subscribe to camera switches; OnDestroy removes
 * that subscription.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

namespace ZenvoDex.Analytics
{
    public class AnalyticsManager : Manager<AnalyticsManager>
    {
        /// <summary>
        /// Seconds between ping events; Ping refuses to run if this is zero.
        /// </summary>
        const float PING_INVTERVAL = 10f;
        #region Public Methods
		/// <summary>
		/// Last view mode reported; until the first UserChangedView call it holds the enum's zero
		/// value.
		/// </summary>
		private ViewMode currentViewMode;
		/// <summary>
		/// Last known camera mode, seeded in the constructor, so a switch to the mode already in
		/// use sends nothing.
		/// </summary>
		private CameraSwitcher.CameraMode currentCamMode;
        /// <summary>
        /// Tile of an image start that has not yet been closed by VRImageEnd; VRImageStart uses it
        /// to end a dangling image with ImageExitMode.Unknown.
        /// </summary>
        private Tile lastStartedTile = null;
        /// <summary>
        /// Exit modes that take the user back to the UI, so VRImageEnd also reports a view change
        /// to UI for them.
        /// </summary>
        private List<ImageExitMode> exitModesToUI;
        /// <summary>
        /// Reads the camera mode once, at construction, as the baseline OnCameraSwitch compares
        /// against.
        /// </summary>
        public AnalyticsManager()
        {
            currentCamMode = CameraSwitcher.CurrentCameraMode;
            exitModesToUI = new List<ImageExitMode>() {
                ImageExitMode.BackHardwareButton,
                ImageExitMode.BackUIButton,
                ImageExitMode.MainMenuHotspot
            };
        }

        /// <summary>
        /// Nothing is set up on awake; subscriptions and pinging begin in Start.
        /// </summary>
        public override void InitializeOnAwake()
        {
        }

        /// <summary>
        /// Read from Settings on every event, so a missing Settings instance throws
        /// NullReferenceException inside each sender's try block, where it is caught and logged.
        /// </summary>
        private string Guid
        {
            get
            {
                return Manager<Settings>.Instance.AccountGUID;
            }
        }

        /// <summary>
        /// Ping and the camera subscription come after the try/catch, so they still start when the
        /// start event fails.
        /// </summary>
        void Start() 
		{
            try
            {
                UnityEngine.Analytics.Analytics.CustomEvent("start", new Dictionary<string, object>
				{
					{ "guid", Guid }
				});
            }
            catch (NullReferenceException nullRefExecption)
            {
                Debug.LogError("[ANALYTICS] Caught a nullreference while sending start. Exception:" + nullRefExecption.Message);
                // The generic message is always logged; this extra one names Settings as the
                // cause.
                if (Manager<Settings>.Instance == null)
                {
                    Debug.LogError("[ANALYTICS] Caught a nullreference while sending start, Settings.Instance is null! Exception:" + nullRefExecption.Message);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("[ANALYTICS] Caught generic exception while sending start: " + ex.Message);
            }
			StartCoroutine(Ping());
            CameraSwitcher.OnSwitch += OnCameraSwitch;
        }

		public override void OnDestroy() {
			base.OnDestroy();
            // Removes the handler so the camera switch event no longer calls into a destroyed
            // manager.
            CameraSwitcher.OnSwitch -= OnCameraSwitch;
		}

        private void OnCameraSwitch(CameraSwitcher.CameraMode newCameraMode)
        {
            try
            {
                // Example: if currentCamMode is A, a switch to A sends nothing; a switch to B
                // sends from A to B and stores B.
                if (newCameraMode != currentCamMode)
                {
                    var oldCameraMode = currentCamMode;
                    // The new mode is stored before sending, so if the send throws (for example
                    // with no current tile), the change is not reported again on a later switch.
                    currentCamMode = newCameraMode;
                    UnityEngine.Analytics.Analytics.CustomEvent("camModeChanged", new Dictionary<string, object>
				    {
					    { "guid", Guid },
					    { "from", oldCameraMode },
					    { "to",  newCameraMode },
                        { "imgid", Manager<PanoramaManager>.Instance.CurrentTile.VrContentID }
				    });
                    if (Application.isEditor || Debug.isDebugBuild) { Debug.Log("[ANALYTICS] camModeChanged => {" + oldCameraMode + "," + newCameraMode + ", " + Manager<PanoramaManager>.Instance.CurrentTile.VrContentID + "}"); }
                }
            }
            catch (NullReferenceException nullRefExecption)
            {
                Debug.LogError("[ANALYTICS] Caught a nullreference while sending camModeChanged. Exception:" + nullRefExecption.Message);
                if (Manager<Settings>.Instance == null)
                {
                    Debug.LogError("[ANALYTICS] Caught a nullreference while sending camModeChanged, Settings.Instance is null! Exception:" + nullRefExecption.Message);
                }
                if (Manager<PanoramaManager>.Instance == null)
                {
                    Debug.LogError("[ANALYTICS] Caught a nullreference while sending camModeChanged, PanoramaManager.Instance is null! Exception:" + nullRefExecption.Message);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("[ANALYTICS] Caught generic exception while sending camModeChanged: " + ex.Message);
            }
        }

        /// <summary>
        /// Reports a clicked link with the object id and URL as given; no check is made on either
        /// value.
        /// </summary>
        public void UserClickedLink(int objectID, string link) {
            try
            {
                UnityEngine.Analytics.Analytics.CustomEvent("linkClicked", new Dictionary<string, object>
				{
					{ "guid", Guid },
					{ "objectid", objectID },
					{ "url", link }
				});

                if (Application.isEditor || Debug.isDebugBuild) { Debug.Log("[ANALYTICS] linkClicked => { " + objectID + ", " + link + "}"); }
            }
            catch (NullReferenceException nullRefExecption)
            {
                Debug.LogError("[ANALYTICS] Caught a nullreference while sending linkClicked. Exception:" + nullRefExecption.Message);
                if (Manager<Settings>.Instance == null)
                {
                    Debug.LogError("[ANALYTICS] Caught a nullreference while sending linkClicked, Settings.Instance is null! Exception:" + nullRefExecption.Message);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("[ANALYTICS] Caught generic exception while sending linkClicked: " + ex.Message);
            }
        }

        /// <summary>
        /// Order matters: first close any image still open, then report the switch to Image view,
        /// then send the start. Example: start image 5, then start image 7 without an end, and the
        /// events are vrImageEnd for 5 (Unknown, to -1) then vrImageStart for 7.
        /// </summary>
        public void VRImageStart() {
            try
            {
                if (lastStartedTile != null) {
                    // Passes the old tile as the override so the end event reports the earlier
                    // image, not the tile that is now current.
                    VRImageEnd(ImageExitMode.Unknown, -1, lastStartedTile);
                }
                if (currentViewMode != ViewMode.Image) {
                    UserChangedView(ViewMode.Image);
                }
                // The tile is captured here but only stored in lastStartedTile after the send
                // succeeds, so a failed send leaves no open start behind.
                var currentTile = Manager<PanoramaManager>.Instance.CurrentTile;
                var activeSearch = Manager<Search>.Instance.CurrentSeachString;
                UnityEngine.Analytics.Analytics.CustomEvent("vrImageStart", new Dictionary<string, object>
				{
					{ "guid", Guid },
					{ "imgid", Manager<PanoramaManager>.Instance.CurrentTile.VrContentID },
                    { "active_search", activeSearch }
				});
                lastStartedTile = currentTile;
                if (Application.isEditor || Debug.isDebugBuild) { Debug.Log("[ANALYTICS] vrImageStart => {" + Manager<PanoramaManager>.Instance.CurrentTile.VrContentID + "," + activeSearch + "}"); }
            }
            catch (NullReferenceException nullRefExecption)
            {
                Debug.LogError("[ANALYTICS] Caught a nullreference while sending vrImageStart. Exception:" + nullRefExecption.Message);
                if (Manager<Settings>.Instance == null)
                {
                    Debug.LogError("[ANALYTICS] Caught a nullreference while sending vrImageStart, Settings.Instance is null! Exception:" + nullRefExecption.Message);
                }
                if (Manager<PanoramaManager>.Instance == null)
                {
                    Debug.LogError("[ANALYTICS] Caught a nullreference while sending vrImageStart, PanoramaManager.Instance is null! Exception:" + nullRefExecption.Message);
                }
                else if (Manager<PanoramaManager>.Instance.CurrentTile == null)
                {
                    Debug.LogError("[ANALYTICS] Caught a nullreference while sending vrImageStart, PanoramaManager.Instance.CurrentTile is null! Exception:" + nullRefExecption.Message);
                }
                if (Manager<Search>.Instance == null)
                {
                    Debug.LogError("[ANALYTICS] Caught a nullreference while sending vrImageStart, Search.Instance is null! Exception:" + nullRefExecption.Message);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("[ANALYTICS] Caught generic exception while sending vrImageStart: " + ex.Message);
            }
        }

        /// <summary>
        /// newVRContentID stays -1 when the next image is not known; overrideEndTile, when given,
        /// replaces the panorama's current tile as the image being ended.
        /// </summary>
        public void VRImageEnd(ImageExitMode exitMode, int newVRContentID = -1, Tile overrideEndTile = null) {
            try
            {
                var currentTile = overrideEndTile != null ? overrideEndTile : Manager<PanoramaManager>.Instance.CurrentTile;
                UnityEngine.Analytics.Analytics.CustomEvent("vrImageEnd", new Dictionary<string, object>
				{
					{ "guid", Guid },
					{ "imgid", currentTile.VrContentID },
					{ "navigation_method", exitMode.ToString() },
					{ "to_imgid", newVRContentID }
				});
                // Cleared only after a successful send; if the send throws, the tile stays set and
                // the next VRImageStart sends another end for it.
                lastStartedTile = null;
                // Example: leaving with BackUIButton while in Image view also sends viewChanged
                // from Image to UI; leaving with Unknown changes no view.
                if (exitModesToUI.Contains(exitMode) && currentViewMode == ViewMode.Image){
                    UserChangedView(ViewMode.UI);
                }
                if (Application.isEditor || Debug.isDebugBuild) { Debug.Log("[ANALYTICS] vrImageEnd => {" + currentTile.VrContentID + "," + exitMode + ", " + newVRContentID + "}"); }
            }
            catch (NullReferenceException nullRefExecption)
            {
                Debug.LogError("[ANALYTICS] Caught a nullreference while sending vrImageEnd. Exception:" + nullRefExecption.Message);
                if (Manager<Settings>.Instance == null)
                {
                    Debug.LogError("[ANALYTICS] Caught a nullreference while sending vrImageEnd, Settings.Instance is null! Exception:" + nullRefExecption.Message);
                }
                if (Manager<PanoramaManager>.Instance == null)
                {
                    Debug.LogError("[ANALYTICS] Caught a nullreference while sending vrImageEnd, PanoramaManager.Instance is null! Exception:" + nullRefExecption.Message);
                }
                else if (Manager<PanoramaManager>.Instance.CurrentTile == null)
                {
                    Debug.LogError("[ANALYTICS] Caught a nullreference while sending vrImageEnd, PanoramaManager.Instance.CurrentTile is null! Exception:" + nullRefExecption.Message);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("[ANALYTICS] Caught generic exception while sending vrImageEnd: " + ex.Message);
            }
        }

        /// <summary>
        /// Sends on every call, including when the new mode equals the current one, so from and to
        /// can match.
        /// </summary>
        public void UserChangedView(ViewMode newViewMode)
        {
            try
            {
                var oldViewMode = currentViewMode;
                // The stored mode is updated before the send, so it changes even if the event
                // fails.
                currentViewMode = newViewMode;
                UnityEngine.Analytics.Analytics.CustomEvent("viewChanged", new Dictionary<string, object>
				{
					{ "guid", Guid },
					{ "from", oldViewMode },
					{ "to",  currentViewMode }
				});

                if (Debug.isDebugBuild) { Debug.Log("[ANALYTICS] viewChanged => {" + oldViewMode + "," + currentViewMode + "}"); }
            }
            catch (NullReferenceException nullRefExecption)
            {
                Debug.LogError("[ANALYTICS] Caught a nullreference while sending viewChanged. Exception:" + nullRefExecption.Message);
                if (Manager<Settings>.Instance == null)
                {
                    Debug.LogError("[ANALYTICS] Caught a nullreference while sending viewChanged, Settings.Instance is null! Exception:" + nullRefExecption.Message);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("[ANALYTICS] Caught generic exception while sending viewChanged: " + ex.Message);
            }
        }

		/// <summary>
		/// Runs until Unity stops the coroutine, such as when this object is destroyed; the first
		/// ping goes out at once in Start.
		/// </summary>
		private IEnumerator Ping()
		{
			// A zero wait would send a ping every frame, so the coroutine ends instead.
			if (Mathf.Approximately(PING_INVTERVAL, 0f)) {
				Debug.LogError("[ANALYTICS] Ping interval should not be zero!!");
				yield break;
			}
			while (true) {
                // The try/catch sits inside the loop and ends before the yield, since C# allows no
                // yield return inside a try that has a catch; a failed ping is logged and the loop
                // continues.
                try
                {
                    if (Application.isEditor || Debug.isDebugBuild) { Debug.Log("[ANALYTICS] ping"); }
                    UnityEngine.Analytics.Analytics.CustomEvent("ping", new Dictionary<string, object>
				    {
					    { "guid", Guid }
				    });
                }
                catch (NullReferenceException nullRefExecption)
                {
                    Debug.LogError("[ANALYTICS] Caught a nullreference while sending ping. Exception:" + nullRefExecption.Message);
                    if (Manager<Settings>.Instance == null)
                    {
                        Debug.LogError("[ANALYTICS] Caught a nullreference while sending ping, Settings.Instance is null! Exception:" + nullRefExecption.Message);
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError("[ANALYTICS] Caught generic exception while sending ping: " + ex.Message);
                }
				// Waits in scaled game time, so the real gap between pings grows when
				// Time.timeScale is below 1.
				yield return new WaitForSeconds(PING_INVTERVAL);
			}
		}

        /// <summary>
        /// Reports session length as seconds since startup; realtimeSinceStartup ignores time
        /// scale.
        /// </summary>
        public void UserQuit()
        {
            try
            {
                UnityEngine.Analytics.Analytics.CustomEvent("end", new Dictionary<string, object>
				{
					{ "guid", Guid },
                    { "time", Time.realtimeSinceStartup }
				});
                if (Application.isEditor || Debug.isDebugBuild) { Debug.Log("[ANALYTICS] end => {" + Time.realtimeSinceStartup + "}"); }
            }
            catch (NullReferenceException nullRefExecption)
            {
                Debug.LogError("[ANALYTICS] Caught a nullreference while sending end. Exception:" + nullRefExecption.Message);
                if (Manager<Settings>.Instance == null)
                {
                    Debug.LogError("[ANALYTICS] Caught a nullreference while sending end, Settings.Instance is null! Exception:" + nullRefExecption.Message);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("[ANALYTICS] Caught generic exception while sending end: " + ex.Message);
            }
		}
        #endregion
    }
}
