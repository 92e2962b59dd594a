// Stand-in for the Unity engine (not available here): UnityEngine.UI, .Events and .EventSystems (no UI geometry).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Button : Behaviour
    {
        // Persistent calls (what a prefab wires up; copied by Instantiate with their target remapped) run before
        // runtime listeners (AddListener; not copied). RemoveAllListeners removes the runtime ones only, as in Unity.
        public class ButtonClickedEvent
        {
            readonly List<UnityAction> m_Listeners = new List<UnityAction>();
            internal readonly List<(Object target, MethodInfo method)> m_Persistent = new List<(Object, MethodInfo)>();

            public void AddListener(UnityAction call) => m_Listeners.Add(call);

            public void RemoveAllListeners() => m_Listeners.Clear();

            public void Invoke()
            {
                foreach ((Object target, MethodInfo method) in m_Persistent) method.Invoke(target, null);
                foreach (UnityAction call in m_Listeners.ToArray()) call();
            }

            // A persistent call to a parameterless instance method (public or not, base classes included) of target.
            internal void AddPersistentListener(Object target, string methodName)
            {
                for (Type t = target.GetType(); t != null; t = t.BaseType)
                {
                    MethodInfo m = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                                               null, Type.EmptyTypes, null);
                    if (m != null)
                    {
                        m_Persistent.Add((target, m));
                        return;
                    }
                }
            }

            internal void CopyPersistentFrom(ButtonClickedEvent source, Cloner cloner)
            {
                foreach ((Object target, MethodInfo method) in source.m_Persistent)
                    m_Persistent.Add((cloner.Remap(target), method));
            }
        }

        internal readonly ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        internal bool m_Interactable = true;

        public ButtonClickedEvent onClick => m_OnClick;

        public bool interactable
        {
            get => m_Interactable;
            set => m_Interactable = value;
        }

        internal override void AfterCopy(Component original, Cloner cloner)
        {
            m_OnClick.CopyPersistentFrom(((Button)original).m_OnClick, cloner);
        }
    }

    public class Image : Behaviour
    {
        internal Sprite m_Sprite;
        internal Color m_Color = Color.white;
        internal Material m_Material;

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

        public float fillAmount { set { } }

        public Material material => m_Material ??= new Material("Default UI Material");

        public RectTransform rectTransform => (RectTransform)transform;

        // Sprites here have no pixel size: nothing to do.
        public void SetNativeSize() { }
    }

    public class Text : Behaviour
    {
        internal string m_Text = "";
        internal Color m_Color = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f);

        public string text
        {
            get => m_Text;
            set => m_Text = value ?? "";
        }

        public Color color
        {
            get => m_Color;
            set => m_Color = value;
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IDragHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    // There is no UI geometry: RaycastAll finds nothing. Pointer events are delivered by the frame loop.
    public class EventSystem : Behaviour
    {
        // The first live EventSystem; if none, a blank "EventSystem" object is created with one.
        public static EventSystem current
        {
            get
            {
                foreach (Component c in World.Components)
                    if (c is EventSystem es) return es;
                return new GameObject("EventSystem").AddComponent<EventSystem>();
            }
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
        }

        // Called by the frame loop after the input edges. No geometry: every active, enabled handler receives the
        // event (OnPointerDown on the press, OnDrag while held when the position changed, OnPointerUp on release),
        // in creation order. No clicks are synthesized.
        internal static void DispatchPointer()
        {
            Vector2 pos = Input.s_MousePosition;
            if (Input.s_Down)
                Deliver<IPointerDownHandler>(pos, (h, e) => h.OnPointerDown(e));
            else if (Input.s_Held && !Input.s_MousePosition.Equals(Input.s_PrevPosition))
                Deliver<IDragHandler>(pos, (h, e) => h.OnDrag(e));
            if (Input.s_Up)
                Deliver<IPointerUpHandler>(pos, (h, e) => h.OnPointerUp(e));
        }

        // The handlers are MonoBehaviours.
        static void Deliver<T>(Vector2 pos, Action<T, PointerEventData> call) where T : class
        {
            foreach (Component c in World.Components.ToArray())
            {
                if (!(c is T handler) || !((Behaviour)c).isActiveAndEnabled) continue;
                var data = new PointerEventData(null) { position = pos };
                try { call(handler, data); }
                catch (Exception ex) { EngineLoop.LogException(ex); }
            }
        }
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }

        public Vector2 position { get; set; }
        public Vector2 pressPosition { set { } }
    }

    public struct RaycastResult
    {
    }

    public class EventTrigger : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler, IPointerClickHandler
    {
        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnPointerClick(PointerEventData eventData) { }
    }
}
