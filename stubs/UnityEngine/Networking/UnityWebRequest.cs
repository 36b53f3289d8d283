// Stand-in for the Unity engine: UnityWebRequest GET over HTTP(S) and file:///.
using System;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        readonly string m_Url;
        WebFetch m_Fetch;

        UnityWebRequest(string url)
        {
            m_Url = url;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri);
        }

        public AsyncOperation Send()
        {
            if (m_Fetch == null)
                m_Fetch = WebFetch.Start(m_Url);
            WebFetch fetch = m_Fetch;
            return new AsyncOperation(() => fetch.isDone);
        }

        public bool isDone
        {
            get { return m_Fetch != null && m_Fetch.isDone; }
        }

        /// <summary>True on a system error (no connection, unknown host, aborted), not on an HTTP error status.</summary>
        public bool isError
        {
            get { return isDone && m_Fetch.isNetworkError; }
        }

        public string error
        {
            get { return isDone ? m_Fetch.error : null; }
        }

        public long responseCode
        {
            get { return isDone ? m_Fetch.responseCode : 0; }
        }

        public void Dispose()
        {
            if (m_Fetch != null)
                m_Fetch.Abort();
        }
    }
}
