// Stand-in for the DOTween tween library (namespace DG.Tweening): a small tween runner. Each frame
// it advances every tween by the engine's Time.deltaTime (a paused game pauses it), applies the
// ease and sets the value; at the end it sets the end value and calls onComplete.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Linear, OutExpo, OutBack, InCirc, InExpo }

    public enum ScrambleMode { None }

    public class Tween
    {
        internal Component Target;
        internal float Duration, Elapsed;
        /// <summary>
        /// A new tween here eases linearly unless SetEase is called, whereas DOTween's default ease
        /// is OutQuad.
        /// </summary>
        internal Ease EaseType = Ease.Linear;
        internal Action<float> Apply;

        public TweenCallback onComplete;

        internal void Complete()
        {
            Apply(1f);
            Tweens.Running.Remove(this);
            onComplete?.Invoke();
        }
    }

    public class Tweener : Tween { }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T tween, Ease ease) where T : Tween
        {
            tween.EaseType = ease;
            return tween;
        }

        public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween
        {
            tween.onComplete = action;
            return tween;
        }
    }

    internal static class Tweens
    {
        internal static readonly List<Tween> Running = new List<Tween>();

        static Tweens()
        {
            Engine.LateFrame += update;
        }

        internal static Tweener Start(Component target, float duration, Action<float> apply)
        {
            var tween = new Tweener { Target = target, Duration = duration, Apply = apply };
            Running.Add(tween);
            return tween;
        }

        private static void update()
        {
            foreach (var tween in Running.ToArray())
            {
                if (!Running.Contains(tween)) continue;
                if (tween.Target == null)
                {
                    Running.Remove(tween);
                    continue;
                }
                tween.Elapsed += Time.deltaTime;
                if (tween.Duration <= tween.Elapsed)
                {
                    tween.Complete();
                }
                else
                {
                    tween.Apply(ease(tween.EaseType, tween.Elapsed / tween.Duration));
                }
            }
        }

        private static float ease(Ease type, float t)
        {
            switch (type)
            {
                case Ease.OutExpo: return 1f - MathF.Pow(2f, -10f * t);
                case Ease.OutBack: { const float c = 1.70158f; var u = t - 1f; return 1f + (c + 1f) * u * u * u + c * u * u; }
                case Ease.InCirc: return 1f - MathF.Sqrt(1f - t * t);
                case Ease.InExpo: return t <= 0f ? 0f : MathF.Pow(2f, 10f * t - 10f);
                default: return t;
            }
        }

        internal static float Lerp(float a, float b, float t) => a + (b - a) * t;
        internal static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * t;

        internal static Tweener Shake(Transform target, float duration, float strength, bool fadeOut, Func<Vector3> get, Action<Vector3> set)
        {
            var origin = get();
            return Start(target, duration, t =>
            {
                if (1f <= t)
                {
                    set(origin);
                    return;
                }
                var power = strength * (fadeOut ? 1f - t : 1f);
                set(origin + new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f)) * power);
            });
        }
    }

    public static class ShortcutExtensions
    {
        /// <summary>Stops the target's tweens; with complete they jump to their end and complete.</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            var killed = Tweens.Running.Where(t => ReferenceEquals(t.Target, target)).ToArray();
            foreach (var tween in killed)
            {
                if (complete) tween.Complete(); else Tweens.Running.Remove(tween);
            }
            return killed.Length;
        }

        public static Tweener DOFade(this Image target, float endValue, float duration)
        {
            var start = target.color.a;
            return Tweens.Start(target, duration, t => { var c = target.color; c.a = Tweens.Lerp(start, endValue, t); target.color = c; });
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            var start = target.color.a;
            return Tweens.Start(target, duration, t => { var c = target.color; c.a = Tweens.Lerp(start, endValue, t); target.color = c; });
        }

        public static Tweener DOColor(this Image target, Color endValue, float duration)
        {
            var start = target.color;
            return Tweens.Start(target, duration, t => target.color = Color.Lerp(start, endValue, t));
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            target.DOScale(Vector3.one * endValue, duration);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            var start = target.localScale;
            return Tweens.Start(target, duration, t => target.localScale = Tweens.Lerp(start, endValue, t));
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration)
        {
            var start = target.anchoredPosition.y;
            return Tweens.Start(target, duration, t => target.anchoredPosition = new Vector2(target.anchoredPosition.x, Tweens.Lerp(start, endValue, t)));
        }

        /// <summary>
        /// Vibrato, randomness and snapping are ignored here. Each frame the position jumps to a
        /// new random offset in x and y, while DOTween uses those arguments to shape the shake.
        /// </summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10,
            float randomness = 90f, bool snapping = false, bool fadeOut = true) =>
            Tweens.Shake(target, duration, strength, fadeOut, () => target.localPosition, v => target.localPosition = v);

        /// <summary>
        /// Vibrato and randomness are ignored here too, unlike DOTween.
        /// </summary>
        public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1f, int vibrato = 10,
            float randomness = 90f, bool fadeOut = true) =>
            Tweens.Shake(target, duration, strength, fadeOut, () => target.localScale, v => target.localScale = v);

        /// <summary>Types the text in, a share of its letters at a time.</summary>
        public static Tweener DOText(this Text target, string endValue, float duration, bool richTextEnabled = true,
            ScrambleMode scrambleMode = ScrambleMode.None, string scrambleChars = null) =>
            Tweens.Start(target, duration, t => target.text = endValue.Substring(0, (int)(endValue.Length * t)));
    }
}
