// Stand-in for the Unity engine: PlayerPrefs, a key/value store kept in a text file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class PlayerPrefs
    {
        /// <summary>
        /// Holds only int and string values; Unity's PlayerPrefs also stores floats through
        /// SetFloat and GetFloat, which this stub lacks.
        /// </summary>
        static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();
        static string s_FilePath;
        static bool s_Loaded;

        /// <summary>
        /// Stand-in only: the file the preferences are kept in; null keeps them in memory only.
        /// Setting it drops what is in memory; the file is read on the next use.
        /// </summary>
        public static string FilePath
        {
            get { return s_FilePath; }
            set
            {
                s_FilePath = value;
                s_Values.Clear();
                s_Loaded = false;
            }
        }

        public static bool HasKey(string key)
        {
            EnsureLoaded();
            return s_Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            EnsureLoaded();
            s_Values.Remove(key);
        }

        public static void SetString(string key, string value)
        {
            EnsureLoaded();
            s_Values[key] = value ?? "";
        }

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            EnsureLoaded();
            object value;
            return s_Values.TryGetValue(key, out value) && value is string s ? s : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            EnsureLoaded();
            s_Values[key] = value;
        }

        public static int GetInt(string key)
        {
            EnsureLoaded();
            object value;
            return s_Values.TryGetValue(key, out value) && value is int i ? i : 0;
        }

        /// <summary>Writes the preferences to FilePath (if set).</summary>
        public static void Save()
        {
            EnsureLoaded();
            // With FilePath null or empty, Save writes nothing and the values last only for this
            // process. Unity always writes to its platform store and also saves on quit, while
            // this stub writes only when Save is called.
            if (string.IsNullOrEmpty(s_FilePath))
                return;
            StringBuilder text = new StringBuilder();
            foreach (KeyValuePair<string, object> pair in s_Values)
            {
                string kind = pair.Value is int ? "int" : "string";
                string value = pair.Value is int i ? i.ToString(CultureInfo.InvariantCulture) : (string)pair.Value;
                text.Append(kind).Append('\t').Append(Escape(pair.Key)).Append('\t').Append(Escape(value)).Append('\n');
            }
            string directory = Path.GetDirectoryName(Path.GetFullPath(s_FilePath));
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
            File.WriteAllText(s_FilePath, text.ToString(), new UTF8Encoding(false));
        }

        static void EnsureLoaded()
        {
            if (s_Loaded)
                return;
            s_Loaded = true;
            if (string.IsNullOrEmpty(s_FilePath) || !File.Exists(s_FilePath))
                return;
            foreach (string line in File.ReadAllLines(s_FilePath, Encoding.UTF8))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3)
                    continue;
                string key = Unescape(parts[1]);
                string value = Unescape(parts[2]);
                int number;
                if (parts[0] == "int" && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                    s_Values[key] = number;
                else if (parts[0] == "string")
                    s_Values[key] = value;
            }
        }

        static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        static string Unescape(string s)
        {
            StringBuilder result = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    result.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
                }
                else
                    result.Append(c);
            }
            return result.ToString();
        }
    }
}
