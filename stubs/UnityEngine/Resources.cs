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

        public string text => Encoding.UTF8.GetString(m_Bytes);

        public byte[] bytes => m_Bytes;
    }

    // Paths are relative to EngineLoop.ResourcesRoot, without extension. Every asset is cached per (kind, path),
    // so the same path returns the same object.
    // - TextAsset: the file <ResourcesRoot>/<path>.<its extension> (the game loads only files that are there).
    // - Sprite, Texture, AudioClip, SpriteAtlas: a blank placeholder named after the path.
    // - GameObject: the prefab built from the prefab list if it has the path, else a blank object named after the
    //   last path segment. Either way an asset: not in the scene, only for Instantiate.
    // Non-generic Load(path): a path starting "Sound/" or "BGM/" is an AudioClip, else a GameObject (the game
    // loads only those two so).
    public static class Resources
    {
        static readonly Dictionary<(string kind, string path), Object> s_Cache = new Dictionary<(string, string), Object>();

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path) => Load(path, typeof(Object));

        internal static Object Load(string path, Type type)
        {
            string kind = KindOf(path, type);
            if (!s_Cache.TryGetValue((kind, path), out Object asset)) s_Cache[(kind, path)] = asset = Create(kind, path);
            return asset;
        }

        // The types the game loads.
        static string KindOf(string path, Type type)
        {
            if (type == typeof(Object))
                return path.StartsWith("Sound/", StringComparison.Ordinal) || path.StartsWith("BGM/", StringComparison.Ordinal) ? "AudioClip" : "GameObject";
            if (type == typeof(GameObject)) return "GameObject";
            if (type == typeof(TextAsset)) return "TextAsset";
            if (type == typeof(Sprite)) return "Sprite";
            if (type == typeof(Texture)) return "Texture";
            return "SpriteAtlas";
        }

        static Object Create(string kind, string path)
        {
            string last = path.Substring(path.LastIndexOf('/') + 1);
            switch (kind)
            {
                case "GameObject": return Prefabs.Build(path) ?? new GameObject(last, true);
                case "TextAsset": return new TextAsset(last, File.ReadAllBytes(FindFile(path)));
                case "Sprite": return new Sprite(path);
                case "Texture": return new Texture2D(path);
                case "AudioClip": return new AudioClip(path);
                default: return new SpriteAtlas(path);
            }
        }

        static string FindFile(string path)
        {
            string full = Path.Combine(EngineLoop.ResourcesRoot, path);
            return Directory.GetFiles(Path.GetDirectoryName(full), Path.GetFileName(full) + ".*")[0];
        }
    }
}
