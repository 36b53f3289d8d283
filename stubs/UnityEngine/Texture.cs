// Stand-in for the Unity engine: textures and sprites; a Texture2D keeps its encoded bytes and reads its size from them.
using System;
using System.Threading;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3
    }

    public class Texture : Object
    {
        static long s_NextId;

        internal int m_Width;
        internal int m_Height;
        readonly IntPtr m_NativePtr = new IntPtr(Interlocked.Increment(ref s_NextId));

        public virtual int width
        {
            get { return m_Width; }
        }

        public virtual int height
        {
            get { return m_Height; }
        }

        /// <summary>Identity only: distinct per texture, the same for the same texture.</summary>
        public IntPtr GetNativeTexturePtr()
        {
            return m_NativePtr;
        }
    }

    public class Texture2D : Texture
    {
        byte[] m_Encoded;

        public Texture2D(int width, int height)
        {
            m_Width = width;
            m_Height = height;
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
            : this(width, height)
        {
        }

        /// <summary>Reads width and height from a PNG (IHDR) or JPEG (SOFn) header and keeps the bytes.</summary>
        public bool LoadImage(byte[] data)
        {
            int w, h;
            // Unlike Unity, no pixels are decoded: only the header's width and height and a copy
            // of the raw bytes are kept.
            if (data == null || !(ImageHeader.TryPng(data, out w, out h) || ImageHeader.TryJpeg(data, out w, out h)))
                return false;
            m_Width = w;
            m_Height = h;
            m_Encoded = (byte[])data.Clone();
            return true;
        }

        public byte[] EncodeToPNG()
        {
            // Unity encodes the pixels as PNG; here the bytes given to LoadImage come back as they
            // were, JPEG included, or an empty array if none were loaded.
            return m_Encoded != null ? (byte[])m_Encoded.Clone() : new byte[0];
        }

        public byte[] EncodeToJPG()
        {
            // Returns the same stored bytes, not a JPEG encoding as in Unity.
            return EncodeToPNG();
        }
    }

    internal static class ImageHeader
    {
        static readonly byte[] PngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        static int BigEndian32(byte[] d, int i)
        {
            return (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3];
        }

        static int BigEndian16(byte[] d, int i)
        {
            return (d[i] << 8) | d[i + 1];
        }

        public static bool TryPng(byte[] d, out int width, out int height)
        {
            width = height = 0;
            if (d.Length < 24)
                return false;
            for (int i = 0; i < PngSignature.Length; i++)
                if (d[i] != PngSignature[i])
                    return false;
            if (d[12] != 'I' || d[13] != 'H' || d[14] != 'D' || d[15] != 'R')
                return false;
            width = BigEndian32(d, 16);
            height = BigEndian32(d, 20);
            return width > 0 && height > 0;
        }

        public static bool TryJpeg(byte[] d, out int width, out int height)
        {
            width = height = 0;
            if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8)
                return false;
            int i = 2;
            while (i + 3 < d.Length)
            {
                if (d[i] != 0xFF)
                    return false;
                byte marker = d[i + 1];
                if (marker == 0xFF)
                {
                    i++;
                    continue;
                }
                if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7))
                {
                    i += 2;
                    continue;
                }
                if (marker == 0xD9 || marker == 0xDA)
                    return false;
                int length = BigEndian16(d, i + 2);
                bool startOfFrame = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                if (startOfFrame)
                {
                    if (i + 8 >= d.Length)
                        return false;
                    height = BigEndian16(d, i + 5);
                    width = BigEndian16(d, i + 7);
                    return width > 0 && height > 0;
                }
                i += 2 + length;
            }
            return false;
        }
    }

    public class Sprite : Object
    {
        Texture2D m_Texture;
        Rect m_Rect;

        Sprite()
        {
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // pivot is ignored here; Unity keeps it as the sprite's pivot.
            return new Sprite { m_Texture = texture, m_Rect = rect };
        }

        public Texture2D texture
        {
            get { return m_Texture; }
        }

        public Rect textureRect
        {
            get { return m_Rect; }
        }
    }
}
