// Stand-in for the Unity engine: audio clips and sources as data holders (nothing is heard).
using System;

namespace UnityEngine
{
    public enum AudioType
    {
        MPEG = 13
    }

    public enum AudioDataLoadState
    {
        Unloaded = 0,
        Loading = 1,
        Loaded = 2,
        Failed = 3
    }

    public sealed class AudioClip : Object
    {
        readonly Func<AudioDataLoadState> m_LoadState;

        internal AudioClip(Func<AudioDataLoadState> loadState)
        {
            m_LoadState = loadState;
        }

        public AudioDataLoadState loadState
        {
            get { return m_LoadState != null ? m_LoadState() : AudioDataLoadState.Loaded; }
        }
    }

    public class AudioSource : Behaviour
    {
        AudioClip m_Clip;
        float m_Volume = 1f;
        bool m_Playing;

        public AudioClip clip
        {
            get { return m_Clip; }
            set { m_Clip = value; }
        }

        public float volume
        {
            get { return m_Volume; }
            set { m_Volume = Mathf.Clamp01(value); }
        }

        /// <summary>True from Play (with a clip) until Stop: clips have no length here.</summary>
        public bool isPlaying
        {
            get { return m_Playing && m_Clip != null; }
        }

        public void Play()
        {
            m_Playing = m_Clip != null;
        }

        public void Stop()
        {
            m_Playing = false;
        }
    }
}
