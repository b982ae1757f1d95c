// Stand-in for DOTween (DG.Tweening): plain tweens stepped once per frame by the frame loop, so the game's scripts run outside Unity.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
    public delegate void TweenCallback();

    public enum Ease
    {
        Linear,
        InOutSine
    }

    public class TweenParams
    {
        internal Ease? ease;

        public TweenParams SetEase(Ease ease)
        {
            this.ease = ease;
            return this;
        }
    }

    // A running tween. The frame loop calls DOTween.Step after the scripts' Update.
    public abstract class Tween
    {
        internal float duration;
        internal float elapsed;
        internal Ease? ease; // null: DOTween's default ease (OutQuad)
        internal bool independentUpdate;
        internal bool started;
        internal bool active = true;
        internal TweenCallback onComplete;

        internal Tween()
        {
        }

        // The Object whose destruction kills the tween (null for DOTween.To).
        internal abstract UnityEngine.Object Target { get; }
        internal abstract void Begin();
        internal abstract void Apply(float t);

        internal static float Evaluate(Ease? ease, float t)
        {
            if (t <= 0f)
            {
                return 0f;
            }
            if (t >= 1f)
            {
                return 1f;
            }
            if (ease == Ease.InOutSine)
            {
                return -((float)System.Math.Cos(System.Math.PI * t) - 1f) / 2f;
            }
            if (ease == null)
            {
                return t * (2f - t);
            }
            return t;
        }

        // Advances by dt; returns true once the tween is done.
        internal bool Advance(float dt)
        {
            if (!started)
            {
                started = true;
                Begin();
            }
            elapsed += dt;
            bool done = duration <= 0f || elapsed >= duration;
            Apply(done ? 1f : Evaluate(ease, elapsed / duration));
            return done;
        }

        internal void Finish()
        {
            active = false;
            DOTween.tweens.Remove(this);
            if (onComplete != null)
            {
                TweenCallback callback = onComplete;
                onComplete = null;
                callback();
            }
        }

        internal void Stop(bool complete)
        {
            if (!active)
            {
                return;
            }
            if (!complete)
            {
                active = false;
                DOTween.tweens.Remove(this);
                return;
            }
            if (!started)
            {
                started = true;
                Begin();
            }
            Apply(1f);
            Finish();
        }
    }

    public abstract class Tweener : Tween
    {
        internal Tweener()
        {
        }
    }

    // One tweened value: read from the getter at the first update, written through the setter.
    internal sealed class ValueTweener<T> : Tweener
    {
        private readonly UnityEngine.Object target;
        private readonly DOGetter<T> getter;
        private readonly DOSetter<T> setter;
        private readonly System.Func<T, T, float, T> lerp;
        private readonly T endValue;
        private T startValue;

        internal ValueTweener(UnityEngine.Object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, System.Func<T, T, float, T> lerp)
        {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.lerp = lerp;
        }

        internal override UnityEngine.Object Target
        {
            get { return target; }
        }

        internal override void Begin()
        {
            startValue = getter();
        }

        internal override void Apply(float t)
        {
            setter(t >= 1f ? endValue : lerp(startValue, endValue, t));
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new List<Tween>();

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Add(new ValueTweener<float>(null, getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t));
        }

        internal static Tweener Add(Tween tween)
        {
            tweens.Add(tween);
            return (Tweener)tween;
        }

        // Called by the frame loop once per frame, right after the scripts' Update messages.
        internal static void Step(float deltaTime, float unscaledDeltaTime)
        {
            foreach (Tween tween in tweens.ToArray())
            {
                if (!tween.active)
                {
                    continue;
                }
                if (tween.Target is object && tween.Target == null)
                {
                    tween.Stop(false);
                    continue;
                }
                try
                {
                    if (tween.Advance(tween.independentUpdate ? unscaledDeltaTime : deltaTime))
                    {
                        tween.Finish();
                    }
                }
                catch (System.Exception e)
                {
                    // As DOTween's safe mode: a failing tween is killed and the error logged.
                    tween.active = false;
                    tweens.Remove(tween);
                    Debug.LogError("DOTween: tween killed after an error: " + e);
                }
            }
        }

        // Drops every tween without completing it (for the host's reset between runs).
        internal static void Clear()
        {
            foreach (Tween tween in tweens)
            {
                tween.active = false;
            }
            tweens.Clear();
        }
    }
}
