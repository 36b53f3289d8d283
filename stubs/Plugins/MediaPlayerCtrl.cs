// Stand-in for Easy Movie Texture's MediaPlayerCtrl (a video player component for Unity).
// It plays no pictures or sound: it loads a local MP4 file, reads its duration (mvhd) and picture
// size (tkhd) from the file's header, reports the first frame on the next frame, advances its
// seek position with Time while playing and reports the end at the duration.
using System;
using System.IO;
using System.Text;
using UnityEngine;

public class MediaPlayerCtrl : MonoBehaviour
{
    #region Types

    public enum MEDIAPLAYER_STATE
    {
        NOT_READY = 0,
        READY = 1,
        END = 2,
        PLAYING = 3,
        PAUSED = 4,
        STOPPED = 5,
        ERROR = 6
    }

    public enum MEDIAPLAYER_ERROR
    {
        MEDIA_ERROR_NOT_VALID_FOR_PROGRESSIVE_PLAYBACK = 200,
        MEDIA_ERROR_IO = -1004,
        MEDIA_ERROR_MALFORMED = -1007,
        MEDIA_ERROR_TIMED_OUT = -110,
        MEDIA_ERROR_UNSUPPORTED = -1010,
        MEDIA_ERROR_SERVER_DIED = 100,
        MEDIA_ERROR_UNKNOWN = 1
    }

    public delegate void VideoEnd();
    public delegate void VideoError(MEDIAPLAYER_ERROR errorCode, MEDIAPLAYER_ERROR errorCodeExtra);
    public delegate void VideoFirstFrameReady();

    #endregion

    #region Inspector Fields

    /// <summary>
    /// Start playing as soon as the video is loaded.
    /// </summary>
    public bool m_bAutoPlay = true;

    /// <summary>
    /// Start again from the beginning at the end of the video.
    /// </summary>
    public bool m_bLoop = false;

    /// <summary>
    /// The renderers whose material shows the video.
    /// </summary>
    public MeshRenderer[] rendererTargetList;

    #endregion

    #region Events

    public VideoEnd OnEnd;
    public VideoError OnVideoError;
    public VideoFirstFrameReady OnVideoFirstFrameReady;

    #endregion

    #region Fields

    private MEDIAPLAYER_STATE currentState = MEDIAPLAYER_STATE.NOT_READY;

    private string fileName = string.Empty;
    private int durationMs;
    private int videoWidth;
    private int videoHeight;
    private float positionMs;
    private float volume = 1.0f;
    private Texture2D videoTexture;

    private bool pendingFirstFrame;
    private bool pendingError;
    private MEDIAPLAYER_ERROR pendingErrorCode = MEDIAPLAYER_ERROR.MEDIA_ERROR_UNKNOWN;

    #endregion

    #region Unity Methods

    void Update()
    {
        if (pendingError)
        {
            pendingError = false;
            currentState = MEDIAPLAYER_STATE.ERROR;
            Debug.LogError("MediaPlayerCtrl: can't play " + fileName + " (" + pendingErrorCode + ")");

            if (OnVideoError != null)
                OnVideoError(pendingErrorCode, MEDIAPLAYER_ERROR.MEDIA_ERROR_UNKNOWN);
            return;
        }

        if (pendingFirstFrame)
        {
            pendingFirstFrame = false;
            currentState = MEDIAPLAYER_STATE.READY;
            ApplyTexture();

            if (m_bAutoPlay)
                Play();

            if (OnVideoFirstFrameReady != null)
                OnVideoFirstFrameReady();
            return;
        }

        if (currentState != MEDIAPLAYER_STATE.PLAYING)
            return;

        // Position advances only with game time, whether or not a frame could be shown; the real
        // player reports the position of its decoder.
        positionMs += Time.deltaTime * 1000f;
        if (positionMs < durationMs)
            return;

        if (m_bLoop)
        {
            positionMs = durationMs > 0 ? positionMs % durationMs : 0f;
            return;
        }

        ReachEnd();
    }

    void OnDestroy()
    {
        UnLoad();
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Loads a video: a file:// URL, an absolute path, or a name relative to the streaming assets.
    /// </summary>
    public void Load(string strFileName)
    {
        UnLoad();

        fileName = strFileName ?? string.Empty;
        string path = ResolvePath(fileName);

        MEDIAPLAYER_ERROR error;
        if (!ReadHeader(path, out durationMs, out videoWidth, out videoHeight, out error))
        {
            pendingErrorCode = error;
            pendingError = true;
            return;
        }

        pendingFirstFrame = true;
    }

    public void Play()
    {
        switch (currentState)
        {
            case MEDIAPLAYER_STATE.END:
                positionMs = 0f;
                currentState = MEDIAPLAYER_STATE.PLAYING;
                break;
            case MEDIAPLAYER_STATE.READY:
            case MEDIAPLAYER_STATE.PAUSED:
            case MEDIAPLAYER_STATE.STOPPED:
                currentState = MEDIAPLAYER_STATE.PLAYING;
                break;
        }
    }

    public void Pause()
    {
        if (currentState == MEDIAPLAYER_STATE.PLAYING)
            currentState = MEDIAPLAYER_STATE.PAUSED;
    }

    public void Stop()
    {
        if (currentState == MEDIAPLAYER_STATE.NOT_READY || currentState == MEDIAPLAYER_STATE.ERROR)
            return;

        positionMs = 0f;
        currentState = MEDIAPLAYER_STATE.STOPPED;
    }

    public void UnLoad()
    {
        pendingFirstFrame = false;
        pendingError = false;
        currentState = MEDIAPLAYER_STATE.NOT_READY;
        positionMs = 0f;
        durationMs = 0;
        videoWidth = 0;
        videoHeight = 0;
        videoTexture = null;
    }

    /// <summary>
    /// Ends the video at once, as if it had played to its end.
    /// </summary>
    public void EndVideo()
    {
        if (currentState == MEDIAPLAYER_STATE.NOT_READY || currentState == MEDIAPLAYER_STATE.ERROR)
            return;

        ReachEnd();
    }

    public void SeekTo(int iSeek)
    {
        if (currentState == MEDIAPLAYER_STATE.NOT_READY || currentState == MEDIAPLAYER_STATE.ERROR)
            return;

        positionMs = Math.Max(0, Math.Min(iSeek, durationMs));
    }

    public int GetSeekPosition()
    {
        return Math.Max(0, Math.Min((int)positionMs, durationMs));
    }

    public int GetDuration()
    {
        return durationMs;
    }

    public void SetVolume(float fVolume)
    {
        // The volume is only stored, clamped to 0..1, and nothing reads it; the real player
        // applies it to its sound output.
        volume = Math.Max(0f, Math.Min(fVolume, 1f));
    }

    public MEDIAPLAYER_STATE GetCurrentState()
    {
        return currentState;
    }

    public int GetVideoWidth()
    {
        return videoWidth;
    }

    public int GetVideoHeight()
    {
        return videoHeight;
    }

    #endregion

    #region Private Methods

    void ReachEnd()
    {
        positionMs = durationMs;
        currentState = MEDIAPLAYER_STATE.END;

        if (OnEnd != null)
            OnEnd();
    }

    void ApplyTexture()
    {
        // The texture stays blank because nothing ever writes pixels to it, so every target shows
        // an empty RGB24 texture of the video's size; the real player fills it with decoded
        // frames.
        videoTexture = new Texture2D(videoWidth, videoHeight, TextureFormat.RGB24, false);
        videoTexture.name = Path.GetFileName(ResolvePath(fileName));

        // A video shown in the UI: the RawImage beside the player shows it
        UnityEngine.UI.RawImage image = GetComponent<UnityEngine.UI.RawImage>();
        if (image != null)
            image.texture = videoTexture;

        if (rendererTargetList == null)
            return;

        foreach (MeshRenderer target in rendererTargetList)
        {
            if (target != null)
                target.material.mainTexture = videoTexture;
        }
    }

    /// <summary>
    /// Turns a file:// URL or a streaming assets name into a path on disk.
    /// </summary>
    static string ResolvePath(string name)
    {
        if (string.IsNullOrEmpty(name))
            return string.Empty;

        if (name.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
        {
            string path = Uri.UnescapeDataString(name.Substring("file://".Length));

            // "file:///C:/..." on Windows, "file:///" + "/data/..." elsewhere
            string trimmed = path.TrimStart('/');
            if (trimmed.Length >= 2 && trimmed[1] == ':')
                return trimmed;

            return "/" + trimmed;
        }

        if (name.Contains("://"))
            return name;

        if (Path.IsPathRooted(name))
            return name;

        return Path.Combine(Application.streamingAssetsPath, name);
    }

    /// <summary>
    /// Reads the duration from the movie header (mvhd) and the picture size from the first
    /// track header (tkhd) that has one.
    /// </summary>
    static bool ReadHeader(string path, out int duration, out int width, out int height, out MEDIAPLAYER_ERROR error)
    {
        duration = 0;
        width = 0;
        height = 0;
        error = MEDIAPLAYER_ERROR.MEDIA_ERROR_IO;

        if (string.IsNullOrEmpty(path) || path.Contains("://") || !File.Exists(path))
            return false;

        error = MEDIAPLAYER_ERROR.MEDIA_ERROR_MALFORMED;

        try
        {
            using (FileStream stream = File.OpenRead(path))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                long moovStart, moovEnd;
                if (!FindBox(reader, 0, stream.Length, "moov", out moovStart, out moovEnd))
                    return false;

                long start, end;
                if (!FindBox(reader, moovStart, moovEnd, "mvhd", out start, out end))
                    return false;

                stream.Position = start;
                byte version = reader.ReadByte();
                stream.Position = start + 4 + (version == 1 ? 16 : 8);
                uint timescale = ReadUInt32(reader);
                ulong length = version == 1 ? ReadUInt64(reader) : ReadUInt32(reader);
                if (timescale == 0)
                    return false;

                duration = (int)(length * 1000UL / timescale);

                long trakStart = moovStart;
                long trakEnd;
                long searchFrom = moovStart;
                while (FindBox(reader, searchFrom, moovEnd, "trak", out trakStart, out trakEnd))
                {
                    searchFrom = trakEnd;
                    long tkhdStart, tkhdEnd;
                    if (!FindBox(reader, trakStart, trakEnd, "tkhd", out tkhdStart, out tkhdEnd))
                        continue;

                    stream.Position = tkhdStart;
                    version = reader.ReadByte();
                    long sizeOffset = 4 + (version == 1 ? 32 : 20) + 8 + 8 + 36;
                    stream.Position = tkhdStart + sizeOffset;
                    int trackWidth = (int)(ReadUInt32(reader) >> 16);
                    int trackHeight = (int)(ReadUInt32(reader) >> 16);
                    if (trackWidth > 0 && trackHeight > 0)
                    {
                        width = trackWidth;
                        height = trackHeight;
                        break;
                    }
                }

                return duration > 0;
            }
        }
        catch (IOException)
        {
            return false;
        }
        catch (UnauthorizedAccessException)
        {
            error = MEDIAPLAYER_ERROR.MEDIA_ERROR_IO;
            return false;
        }
    }

    /// <summary>
    /// Finds the first box of the given type between start and end; returns the range of its body.
    /// </summary>
    static bool FindBox(BinaryReader reader, long start, long end, string type, out long bodyStart, out long bodyEnd)
    {
        Stream stream = reader.BaseStream;
        long position = start;
        bodyStart = 0;
        bodyEnd = 0;

        while (position + 8 <= end)
        {
            stream.Position = position;
            ulong size = ReadUInt32(reader);
            string boxType = Encoding.ASCII.GetString(reader.ReadBytes(4));
            long headerSize = 8;

            if (size == 1)
            {
                size = ReadUInt64(reader);
                headerSize = 16;
            }
            else if (size == 0)
            {
                size = (ulong)(end - position);
            }

            if (size < (ulong)headerSize || position + (long)size > end)
                return false;

            if (boxType == type)
            {
                bodyStart = position + headerSize;
                bodyEnd = position + (long)size;
                return true;
            }

            position += (long)size;
        }

        return false;
    }

    static uint ReadUInt32(BinaryReader reader)
    {
        byte[] b = reader.ReadBytes(4);
        if (b.Length < 4)
            throw new EndOfStreamException();
        return (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
    }

    static ulong ReadUInt64(BinaryReader reader)
    {
        ulong high = ReadUInt32(reader);
        ulong low = ReadUInt32(reader);
        return high << 32 | low;
    }

    #endregion
}
