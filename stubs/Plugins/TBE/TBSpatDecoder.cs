// Stand-in for Two Big Ears' TBSpatDecoder (3Dception spatial audio decoder for Unity).
// It renders no sound: it accepts a .tbe file that exists, keeps its play state, volume and
// the external clock that a video player drives it with.
using System.IO;
using UnityEngine;

namespace TBE
{
    public enum TBError
    {
        TB_NO_ERROR = 0,
        TB_ERROR = -1,
        TB_NOT_INITIALISED = -2,
        TB_FILE_NOT_FOUND = -3
    }

    public enum TBPlayState
    {
        TB_STATE_INVALID = -1,
        TB_STATE_STOPPED = 0,
        TB_STATE_PLAYING = 1,
        TB_STATE_PAUSED = 2
    }

    public enum TriggerType
    {
        None,
        OnAwake,
        OnStart
    }

    public enum TBSyncMode
    {
        TB_SYNC_INTERNAL,
        TB_SYNC_EXTERNAL
    }

    public class TBSpatDecoder : MonoBehaviour
    {
        #region Inspector Fields

        public TriggerType loadTriggerType = TriggerType.OnStart;
        public TriggerType playTriggerType = TriggerType.OnStart;
        public TBSyncMode syncMode = TBSyncMode.TB_SYNC_INTERNAL;
        public float volume = 1.0f;

        #endregion

        #region Fields

        private TBPlayState state = TBPlayState.TB_STATE_INVALID;
        private int externalClockInMs;

        #endregion

        #region Properties

        public TBPlayState playState
        {
            get { return state; }
        }

        /// <summary>
        /// The last time set by setExternalClockInMs.
        /// </summary>
        public int externalClock
        {
            get { return externalClockInMs; }
        }

        #endregion

        #region Public Methods

        public TBError loadAssetFromPath(string path)
        {
            state = TBPlayState.TB_STATE_INVALID;
            externalClockInMs = 0;

            if (string.IsNullOrEmpty(path))
                return TBError.TB_ERROR;

            // Only the file's existence is checked here. Any file that exists, whatever its
            // extension or content, loads with TB_NO_ERROR, whereas the spatial audio decoder
            // itself reads and decodes the asset.
            if (!File.Exists(path))
                return TBError.TB_FILE_NOT_FOUND;

            state = TBPlayState.TB_STATE_STOPPED;
            return TBError.TB_NO_ERROR;
        }

        public void play()
        {
            if (state != TBPlayState.TB_STATE_INVALID)
                state = TBPlayState.TB_STATE_PLAYING;
        }

        public void pause()
        {
            if (state == TBPlayState.TB_STATE_PLAYING)
                state = TBPlayState.TB_STATE_PAUSED;
        }

        public void stop()
        {
            if (state == TBPlayState.TB_STATE_INVALID)
                return;

            state = TBPlayState.TB_STATE_STOPPED;
            externalClockInMs = 0;
        }

        public void setExternalClockInMs(int timeInMs)
        {
            externalClockInMs = timeInMs;
        }

        #endregion
    }
}
