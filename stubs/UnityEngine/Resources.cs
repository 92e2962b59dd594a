// Stand-in for the Unity engine (not available here): Resources.Load and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine.U2D;

namespace UnityEngine
{
    public sealed class TextAsset : Object
    {
        readonly byte[] m_Bytes;

        internal TextAsset(string name, byte[] bytes)
        {
            this.name = name;
            m_Bytes = bytes;
        }

        public string text
        {
            get
            {
                string s = Encoding.UTF8.GetString(m_Bytes);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        public byte[] bytes => m_Bytes;
    }

    // Paths are relative to EngineLoop.ResourcesRoot, without extension. Every asset is cached per (kind, path),
    // so the same path returns the same object.
    // - TextAsset: the file <ResourcesRoot>/<path>.<any extension> (null if there is none).
    // - Sprite, Texture/Texture2D, AudioClip, SpriteAtlas: a blank placeholder named after the path.
    // - GameObject: the prefab built from the prefab list if it has the path, else a blank object named after the
    //   last path segment. Either way an asset: not in the scene, only for Instantiate.
    // Non-generic Load(path), the plain rule: a path starting "Sound/" or "BGM/" is an AudioClip; else the prefab
    // if the prefab list has the path; else a TextAsset if such a file exists; else a (blank) GameObject.
    public static class Resources
    {
        static readonly Dictionary<(string kind, string path), Object> s_Cache = new Dictionary<(string, string), Object>();

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path) => Load(path, typeof(Object));

        internal static Object Load(string path, Type type)
        {
            if (path == null) return null;
            string kind = KindOf(path, type);
            if (kind == null) return null;
            if (s_Cache.TryGetValue((kind, path), out Object cached) && !Object.IsNull(cached)) return cached;
            Object asset = Create(kind, path);
            if (!ReferenceEquals(asset, null)) s_Cache[(kind, path)] = asset;
            return asset;
        }

        static string KindOf(string path, Type type)
        {
            if (type == typeof(Object))
            {
                if (path.StartsWith("Sound/", StringComparison.Ordinal) || path.StartsWith("BGM/", StringComparison.Ordinal)) return "AudioClip";
                if (Prefabs.Has(path)) return "GameObject";
                if (FindFile(path) != null) return "TextAsset";
                return "GameObject";
            }
            if (type == typeof(GameObject)) return "GameObject";
            if (type == typeof(TextAsset)) return "TextAsset";
            if (type == typeof(Sprite)) return "Sprite";
            if (type == typeof(Texture) || type == typeof(Texture2D)) return "Texture";
            if (type == typeof(AudioClip)) return "AudioClip";
            if (type == typeof(SpriteAtlas)) return "SpriteAtlas";
            return null;
        }

        static Object Create(string kind, string path)
        {
            string last = path.Substring(path.LastIndexOf('/') + 1);
            switch (kind)
            {
                case "GameObject":
                    return Prefabs.Has(path) ? Prefabs.Build(path) : new GameObject(last, true);
                case "TextAsset":
                    string file = FindFile(path);
                    return file == null ? null : new TextAsset(last, File.ReadAllBytes(file));
                case "Sprite": return new Sprite(path);
                case "Texture": return new Texture2D(path);
                case "AudioClip": return new AudioClip(path);
                case "SpriteAtlas": return new SpriteAtlas(path);
            }
            return null;
        }

        // <ResourcesRoot>/<path>.<ext>, first in ordinal order; .meta files ignored.
        internal static string FindFile(string path)
        {
            string root = EngineLoop.ResourcesRoot;
            if (string.IsNullOrEmpty(root)) return null;
            string full = Path.Combine(root, path.Replace('/', Path.DirectorySeparatorChar));
            string dir = Path.GetDirectoryName(full), name = Path.GetFileName(full);
            if (!Directory.Exists(dir)) return null;
            string[] files = Directory.GetFiles(dir, name + ".*");
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string f in files)
                if (Path.GetFileNameWithoutExtension(f) == name && !f.EndsWith(".meta", StringComparison.Ordinal)) return f;
            return null;
        }
    }
}
