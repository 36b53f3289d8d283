// Stand-in for the Unity engine: WWW, a GET over HTTP(S) or file:/// run on a background task.
using System;
using System.IO;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        const string UrlForbidden = "@&;:<>=?\"'/\\!#%+$,{}|^[]`";
        const string LowerHex = "0123456789abcdef";

        readonly WebFetch m_Fetch;

        public WWW(string url)
        {
            m_Fetch = WebFetch.Start(url);
        }

        public bool isDone
        {
            get { return m_Fetch.isDone; }
        }

        public float progress
        {
            get { return m_Fetch.progress; }
        }

        /// <summary>Null while downloading and on success; the status line ("404 Not Found") or the failure otherwise.</summary>
        public string error
        {
            get { return m_Fetch.isDone ? m_Fetch.error : null; }
        }

        public byte[] bytes
        {
            get { return m_Fetch.isDone && m_Fetch.bytes != null ? m_Fetch.bytes : new byte[0]; }
        }

        public string text
        {
            get
            {
                byte[] data = bytes;
                int start = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(data, start, data.Length - start);
            }
        }

        /// <summary>A new texture each call, sized from the downloaded PNG or JPEG; 8x8 when the data is no image.</summary>
        public Texture2D texture
        {
            get
            {
                Texture2D result = new Texture2D(2, 2);
                if (!result.LoadImage(bytes))
                    result = new Texture2D(8, 8);
                return result;
            }
        }

        public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType)
        {
            WebFetch fetch = m_Fetch;
            // threeD, stream and audioType are ignored and no samples are decoded. The clip only
            // reports Loading until the fetch ends, then Loaded if the fetch ended without error
            // and with some bytes, and Failed otherwise. Unity decodes the data according to
            // audioType.
            return new AudioClip(() =>
            {
                if (!fetch.isDone)
                    return AudioDataLoadState.Loading;
                return string.IsNullOrEmpty(fetch.error) && fetch.bytes != null && fetch.bytes.Length > 0
                    ? AudioDataLoadState.Loaded
                    : AudioDataLoadState.Failed;
            });
        }

        public void Dispose()
        {
            m_Fetch.Abort();
        }

        /// <summary>Unity's URL escaping: space as '+', forbidden and non-ASCII bytes as lower-case %xx (UTF-8).</summary>
        public static string EscapeURL(string s)
        {
            if (s == null)
                return null;
            if (s == "")
                return "";
            StringBuilder result = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(s))
            {
                if (b == (byte)' ')
                    result.Append('+');
                else if (b < 32 || b > 126 || UrlForbidden.IndexOf((char)b) >= 0)
                    result.Append('%').Append(LowerHex[b >> 4]).Append(LowerHex[b & 15]);
                else
                    result.Append((char)b);
            }
            return result.ToString();
        }

        /// <summary>Unity's URL unescaping: '+' as space, %xx as a byte, read as UTF-8.</summary>
        public static string UnEscapeURL(string s)
        {
            if (s == null)
                return null;
            if (s.IndexOf('%') == -1 && s.IndexOf('+') == -1)
                return s;
            byte[] input = Encoding.UTF8.GetBytes(s);
            MemoryStream output = new MemoryStream();
            for (int i = 0; i < input.Length; i++)
            {
                byte b = input[i];
                int hi, lo;
                if (b == (byte)'%' && i + 2 < input.Length && (hi = HexValue(input[i + 1])) >= 0 && (lo = HexValue(input[i + 2])) >= 0)
                {
                    output.WriteByte((byte)(hi * 16 + lo));
                    i += 2;
                }
                else if (b == (byte)'+')
                    output.WriteByte((byte)' ');
                else
                    output.WriteByte(b);
            }
            return Encoding.UTF8.GetString(output.ToArray());
        }

        static int HexValue(byte c)
        {
            if (c >= '0' && c <= '9') return c - '0';
            if (c >= 'a' && c <= 'f') return c - 'a' + 10;
            if (c >= 'A' && c <= 'F') return c - 'A' + 10;
            return -1;
        }
    }
}
