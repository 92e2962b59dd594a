// Stand-in for DOTween (DG.Tweening, not available here): the tweens the game creates, interpolated linearly over
// their duration in the engine's frame loop by a hidden runner object; OnUpdate each frame, OnComplete at the end.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public abstract class Tween
    {
        public TweenCallback onComplete;
        internal TweenCallback onUpdate;
        internal float duration;
        internal float elapsed;
        internal int loops = 1;
        internal bool paused;
        internal bool started;

        internal abstract void Begin();
        internal abstract void Apply(float t);

        // returns false once the tween is over
        internal bool Step(float deltaTime)
        {
            if (paused)
            {
                return true;
            }
            if (!started)
            {
                started = true;
                Begin();
            }
            elapsed += deltaTime;
            float t = duration > 0f ? Mathf.Clamp(elapsed / duration, 0f, 1f) : 1f;
            Apply(t);
            if (onUpdate != null)
            {
                onUpdate();
            }
            if (t < 1f)
            {
                return true;
            }
            if (loops < 0 || --loops > 0)
            {
                elapsed = 0f;
                return true;
            }
            if (onComplete != null)
            {
                onComplete();
            }
            return false;
        }
    }

    public abstract class Tweener : Tween
    {
    }

    internal class ValueTweener<T> : Tweener
    {
        private readonly DOGetter<T> m_getter;
        private readonly DOSetter<T> m_setter;
        private readonly T m_end;
        private readonly System.Func<T, T, float, T> m_lerp;
        private T m_start;

        public ValueTweener(DOGetter<T> getter, DOSetter<T> setter, T end, float time, System.Func<T, T, float, T> lerp)
        {
            m_getter = getter;
            m_setter = setter;
            m_end = end;
            m_lerp = lerp;
            duration = time;
        }

        internal override void Begin()
        {
            m_start = m_getter();
        }

        internal override void Apply(float t)
        {
            // Unlike DOTween, where a tween uses the default OutQuad ease unless told otherwise,
            // the value here moves in a straight line from start to end as t goes from 0 to 1.
            m_setter(m_lerp(m_start, m_end, t));
        }
    }

    public static class DOTween
    {
        private static readonly List<Tween> s_tweens = new List<Tween>();
        private static DOTweenComponent s_runner;

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Add(new ValueTweener<float>(getter, setter, endValue, duration, Mathf.Lerp));
        }

        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return Add(new ValueTweener<Vector2>(getter, setter, endValue, duration, Vector2.Lerp));
        }

        public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
        {
            return Add(new ValueTweener<float>(() => getter().a, a =>
            {
                Color c = getter();
                c.a = a;
                setter(c);
            }, endValue, duration, Mathf.Lerp));
        }

        internal static Tweener Add(Tweener tween)
        {
            if (s_runner == null)
            {
                GameObject go = new GameObject("[DOTween]");
                Object.DontDestroyOnLoad(go);
                s_runner = go.AddComponent<DOTweenComponent>();
            }
            s_tweens.Add(tween);
            return tween;
        }

        internal static void Remove(Tween tween)
        {
            s_tweens.Remove(tween);
        }

        internal static void Update(float deltaTime)
        {
            foreach (Tween tween in s_tweens.ToArray())
            {
                if (s_tweens.Contains(tween) && !tween.Step(deltaTime))
                {
                    s_tweens.Remove(tween);
                }
            }
        }
    }

    internal class DOTweenComponent : MonoBehaviour
    {
        private void Update()
        {
            DOTween.Update(Time.deltaTime);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onUpdate = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            t.loops = loops;
            return t;
        }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t)
        {
            DOTween.Remove(t);
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            t.paused = true;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
        {
            return DOTween.To(() => target.localPosition.x, x => target.localPosition = new Vector3(x, target.localPosition.y, target.localPosition.z), endValue, duration);
        }
    }
}
