// Stand-in for the Unity engine: Application, whose paths and platform facts the host sets.
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Only three of Unity's platforms.
    /// </summary>
    public enum RuntimePlatform
    {
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    public enum SystemLanguage
    {
        Afrikaans = 0,
        Arabic = 1,
        Basque = 2,
        Belarusian = 3,
        Bulgarian = 4,
        Catalan = 5,
        Chinese = 6,
        Czech = 7,
        Danish = 8,
        Dutch = 9,
        English = 10,
        Estonian = 11,
        Faroese = 12,
        Finnish = 13,
        French = 14,
        German = 15,
        Greek = 16,
        Hebrew = 17,
        Hugarian = 18,
        Icelandic = 19,
        Indonesian = 20,
        Italian = 21,
        Japanese = 22,
        Korean = 23,
        Latvian = 24,
        Lithuanian = 25,
        Norwegian = 26,
        Polish = 27,
        Portuguese = 28,
        Romanian = 29,
        Russian = 30,
        SerboCroatian = 31,
        Slovak = 32,
        Slovenian = 33,
        Spanish = 34,
        Swedish = 35,
        Thai = 36,
        Turkish = 37,
        Ukrainian = 38,
        Vietnamese = 39,
        ChineseSimplified = 40,
        ChineseTraditional = 41,
        Unknown = 42,
        Hungarian = 18
    }

    public class Application
    {
        static readonly string s_DefaultRoot = Path.Combine(Path.GetTempPath(), "unity-standin");
        static string s_PersistentDataPath = Path.Combine(s_DefaultRoot, "persistent");
        static string s_TemporaryCachePath = Path.Combine(s_DefaultRoot, "cache");
        static string s_StreamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        /// <summary>Created when read, as Unity guarantees it exists. Settable by the host.</summary>
        public static string persistentDataPath
        {
            get { return Existing(s_PersistentDataPath); }
            set { s_PersistentDataPath = value; }
        }

        /// <summary>Created when read. Settable by the host.</summary>
        public static string temporaryCachePath
        {
            get { return Existing(s_TemporaryCachePath); }
            set { s_TemporaryCachePath = value; }
        }

        public static string streamingAssetsPath
        {
            get { return s_StreamingAssetsPath; }
            set { s_StreamingAssetsPath = value; }
        }

        /// <summary>
        /// Read-only in Unity and taken from the real device; settable here, with platform starting
        /// as Android and isEditor false on any machine.
        /// </summary>
        public static bool isEditor { get; set; }

        public static bool isPlaying { get; set; } = true;

        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;

        public static string version { get; set; } = "1.0";

        public static string productName { get; set; } = "";

        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static void OpenURL(string url)
        {
            // Only prints the URL, where Unity opens it.
            Console.Out.WriteLine("OpenURL: " + url);
        }

        public static void Quit()
        {
            // Unity ignores Quit in the editor, while this stub quits even when isEditor is true.
            Console.Out.WriteLine("Application.Quit");
            PlayerPrefs.Save();
            EngineHost.RequestQuit();
        }

        static string Existing(string path)
        {
            if (!string.IsNullOrEmpty(path))
                Directory.CreateDirectory(path);
            return path;
        }
    }
}
