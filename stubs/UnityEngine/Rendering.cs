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
                    if (c is Camera cam && cam.m_GameObject.m_Tag == "MainCamera") return cam;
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
        ScreenSpaceCamera = 1,
    }

    // Nothing is drawn here: what is set only for drawing (canvas, sorting, colors, sizes, property blocks, animator
    // states) is not kept.
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { set { } }
        public Camera worldCamera { set { } }
        public float planeDistance { set { } }
        public int sortingOrder { set { } }
    }

    public class Renderer : Component
    {
        internal bool m_Enabled = true;
        internal Material m_Material;

        public bool enabled
        {
            get => m_Enabled;
            set => m_Enabled = value;
        }

        public int sortingOrder { set { } }

        public string sortingLayerName { set { } }

        // Each renderer has its own material (Unity's .material makes a per-renderer copy too).
        public Material material => m_Material ??= new Material("Default Material");

        public void SetPropertyBlock(MaterialPropertyBlock properties) { }
    }

    public sealed class SpriteRenderer : Renderer
    {
        internal Sprite m_Sprite;

        public Sprite sprite
        {
            get => m_Sprite;
            set => m_Sprite = value;
        }

        public Color color { set { } }

        public Vector2 size { set { } }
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

        public string text
        {
            get => m_Text;
            set => m_Text = value;
        }

        public Color color { set { } }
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
        internal Sprite(string name)
        {
            this.name = name;
        }

        public Texture2D texture => new Texture2D(name);
    }

    public sealed class Material : Object
    {
        internal readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();

        internal Material(string name) { this.name = name; }

        public void SetFloat(string name, float value) { m_Floats[name] = value; }

        public float GetFloat(string name) => m_Floats.TryGetValue(name, out float v) ? v : 0f;
    }

    public sealed class MaterialPropertyBlock
    {
        public void SetTexture(string name, Texture value) { }

        public void SetColor(string name, Color value) { }
    }

    public sealed class Animator : Behaviour
    {
        public void Play(string stateName) { }
    }
}

namespace UnityEngine.U2D
{
    public sealed class SpriteAtlas : Object
    {
        internal SpriteAtlas(string name) { this.name = name; }

        // A blank sprite named after the request.
        public Sprite GetSprite(string name) => new Sprite(name);
    }
}
