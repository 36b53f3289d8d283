// Stand-in for the Unity engine: Resources, a registry of assets that the host fills, with text assets also read from disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly string[] s_TextExtensions = { ".xml", ".txt", ".bytes", ".json", ".csv" };

        /// <summary>Stand-in only: the host registers what the project's Resources folder held, by its path without extension.</summary>
        public static void Register(string path, Object asset)
        {
            s_Assets[Normalize(path)] = asset;
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        /// <summary>
        /// The registered asset of that type; else, for a text asset, the file Resources/{path}.xml, .txt, .bytes,
        /// .json or .csv next to the program's assemblies; else null.
        /// </summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            Object asset;
            if (s_Assets.TryGetValue(Normalize(path), out asset) && asset != null && systemTypeInstance.IsInstanceOfType(asset))
                return asset;
            if (systemTypeInstance == typeof(Object) || systemTypeInstance == typeof(TextAsset))
            {
                string root = Path.Combine(AppContext.BaseDirectory, "Resources");
                foreach (string extension in s_TextExtensions)
                {
                    string file = Path.Combine(root, Normalize(path) + extension);
                    if (File.Exists(file))
                        return new TextAsset(Encoding.UTF8.GetString(File.ReadAllBytes(file)).TrimStart('\uFEFF')) { name = Path.GetFileName(path) };
                }
            }
            return null;
        }

        public static void UnloadAsset(Object assetToUnload)
        {
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation(null);
        }

        static string Normalize(string path)
        {
            return (path ?? "").Replace('\\', '/').Trim('/');
        }
    }
}
