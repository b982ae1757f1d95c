// Stand-in for DOTween (DG.Tweening): the shortcut and settings extension methods the game's scripts chain on tweens.
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        // Moves the transform's world position to endValue.
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Add(new ValueTweener<Vector3>(target, () => target.position, v => target.position = v, endValue, duration, Vector3.Lerp));
        }

        // Turns the transform's world rotation to the euler angles endValue, the shortest way.
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Add(new ValueTweener<Quaternion>(target, () => target.rotation, q => target.rotation = q, Quaternion.Euler(endValue), duration, Quaternion.Slerp));
        }
    }

    public static class TweenExtensions
    {
        // Stops the tween; with complete, it first jumps to its end value and calls OnComplete.
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t != null)
            {
                t.Stop(complete);
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        // true: the tween runs on unscaled time (ignores Time.timeScale).
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            if (t != null)
            {
                t.independentUpdate = isIndependentUpdate;
            }
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null)
            {
                t.onComplete = action;
            }
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null)
            {
                t.ease = ease;
            }
            return t;
        }

        public static T SetAs<T>(this T t, TweenParams tweenParams) where T : Tween
        {
            if (t != null && tweenParams != null)
            {
                t.ease = tweenParams.ease;
            }
            return t;
        }
    }
}
