// Stand-in for the Unity engine (not available here): camera, canvas, renderers, sprites, materials, animator.
using System.Collections.Generic;

namespace UnityEngine
{
    // Orthographic on the fixed 720 x 1280 screen, orthographicSize 6.4 (100 px per world unit),
    // screen (0,0) bottom-left. Every camera maps the same way from its own position.
    public sealed class Camera : Behaviour
    {
        internal const float PixelsPerUnit = 100f;

        // The first Camera whose object has tag "MainCamera"; if none, a blank "Main Camera" is created.
        public static Camera main
        {
            get
            {
                foreach (Component c in World.Components)
                    if (c is Camera cam && !cam.m_Destroyed && cam.m_GameObject.m_Tag == "MainCamera") return cam;
                var go = new GameObject("Main Camera");
                go.tag = "MainCamera";
                return go.AddComponent<Camera>();
            }
        }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (p.x - Screen.Width * 0.5f) / PixelsPerUnit,
                               c.y + (p.y - Screen.Height * 0.5f) / PixelsPerUnit,
                               c.z + p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            Vector3 c = transform.position;
            return new Vector3((w.x - c.x) * PixelsPerUnit + Screen.Width * 0.5f,
                               (w.y - c.y) * PixelsPerUnit + Screen.Height * 0.5f,
                               w.z - c.z);
        }

        public Ray ScreenPointToRay(Vector3 p) => new Ray(ScreenToWorldPoint(p));
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2,
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public int sortingOrder { get; set; }
    }

    public class Renderer : Component
    {
        internal bool m_Enabled = true;
        internal int m_SortingOrder;
        internal string m_SortingLayerName = "Default";
        internal Material m_Material;
        internal MaterialPropertyBlock m_PropertyBlock;

        public bool enabled
        {
            get => m_Enabled;
            set => m_Enabled = value;
        }

        public int sortingOrder
        {
            get => m_SortingOrder;
            set => m_SortingOrder = value;
        }

        public string sortingLayerName
        {
            get => m_SortingLayerName;
            set => m_SortingLayerName = value;
        }

        // Each renderer has its own material (Unity's .material makes a per-renderer copy too).
        public Material material => m_Material ??= new Material("Default Material");

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            m_PropertyBlock = properties == null ? null : new MaterialPropertyBlock(properties);
        }

        internal override void AfterCopy(Component original, Cloner cloner)
        {
            var src = (Renderer)original;
            if (src.m_Material != null) m_Material = new Material(src.m_Material);
            if (src.m_PropertyBlock != null) m_PropertyBlock = new MaterialPropertyBlock(src.m_PropertyBlock);
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        internal Sprite m_Sprite;
        internal Color m_Color = Color.white;
        internal Vector2 m_Size = new Vector2(1f, 1f);

        public Sprite sprite
        {
            get => m_Sprite;
            set => m_Sprite = value;
        }

        public Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        public Vector2 size
        {
            get => m_Size;
            set => m_Size = value;
        }
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    public sealed class TrailRenderer : Renderer
    {
        public void Clear() { }
    }

    public sealed class ParticleSystem : Component
    {
        public void Clear() { }
    }

    public sealed class TextMesh : Component
    {
        internal string m_Text = "";
        internal Color m_Color = Color.white;

        public string text
        {
            get => m_Text;
            set => m_Text = value;
        }

        public Color color
        {
            get => m_Color;
            set => m_Color = value;
        }
    }

    public class Texture : Object
    {
        internal Texture(string name) { this.name = name; }
    }

    public sealed class Texture2D : Texture
    {
        internal Texture2D(string name) : base(name) { }
    }

    public sealed class Sprite : Object
    {
        readonly Texture2D m_Texture;

        internal Sprite(string name)
        {
            this.name = name;
            m_Texture = new Texture2D(name);
        }

        public Texture2D texture => m_Texture;
    }

    public sealed class Material : Object
    {
        internal readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();

        internal Material(string name) { this.name = name; }

        internal Material(Material source)
        {
            name = source.name;
            foreach (KeyValuePair<string, float> kv in source.m_Floats) m_Floats[kv.Key] = kv.Value;
        }

        public void SetFloat(string name, float value) { m_Floats[name] = value; }

        public float GetFloat(string name) => m_Floats.TryGetValue(name, out float v) ? v : 0f;
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        internal readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();

        public MaterialPropertyBlock() { }

        internal MaterialPropertyBlock(MaterialPropertyBlock source)
        {
            foreach (KeyValuePair<string, Texture> kv in source.m_Textures) m_Textures[kv.Key] = kv.Value;
            foreach (KeyValuePair<string, Color> kv in source.m_Colors) m_Colors[kv.Key] = kv.Value;
        }

        public void SetTexture(string name, Texture value) { m_Textures[name] = value; }

        public void SetColor(string name, Color value) { m_Colors[name] = value; }
    }

    public sealed class Animator : Behaviour
    {
        internal string m_LastState;

        public void Play(string stateName) { m_LastState = stateName; }

        // Stand-in only (not Unity API): the state last passed to Play, for the host and tests.
        public string LastState => m_LastState;
    }
}

namespace UnityEngine.U2D
{
    public sealed class SpriteAtlas : Object
    {
        readonly Dictionary<string, Sprite> m_Sprites = new Dictionary<string, Sprite>();

        internal SpriteAtlas(string name) { this.name = name; }

        // A blank sprite named after the request (the same one each time).
        public Sprite GetSprite(string name)
        {
            if (name == null) return null;
            if (!m_Sprites.TryGetValue(name, out Sprite s)) m_Sprites[name] = s = new Sprite(name);
            return s;
        }
    }
}
