// Stand-in for DOTween (DG.Tweening): tweens that move their values each frame in scaled time,
// driven by the Update of a hidden object kept across scenes, with sequences, eases, OnComplete
// and Kill. A tween whose target was destroyed is dropped.
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// Only four eases exist in this stub, while DOTween defines many more, such as Linear.
    /// </summary>
    public enum Ease { OutQuad, InBack, OutBack, OutQuart }

    public abstract class Tween
    {
        internal object target;
        internal float duration, elapsed;
        internal TweenCallback onComplete;
        internal bool isComplete;
        bool begun;

        internal virtual void Begin() { }

        internal abstract void Apply(float time);

        internal void Goto(float time)
        {
            if (!begun)
            {
                begun = true;
                Begin();
            }
            elapsed = Math.Min(time, duration);
            Apply(elapsed);
            if (elapsed >= duration && !isComplete)
            {
                isComplete = true;
                onComplete?.Invoke();
            }
        }
    }

    /// <summary>Moves one value; its start value is read when it starts playing.</summary>
    public class Tweener : Tween
    {
        readonly Func<Action<float>> setup;
        Action<float> set;
        internal Ease ease;
        internal bool eased = true;

        internal Tweener(object target, float duration, Func<Action<float>> setup)
        {
            this.target = target;
            this.duration = duration;
            this.setup = setup;
            DOTween.Add(this);
        }

        internal override void Begin() => set = setup();

        internal override void Apply(float time)
        {
            float t = duration > 0 ? time / duration : 1f;
            set(eased ? Curve(ease, t) : t);
        }

        static float Curve(Ease ease, float t)
        {
            const float s = 1.70158f;
            switch (ease)
            {
                case Ease.InBack: return t * t * ((s + 1) * t - s);
                case Ease.OutBack: t -= 1; return t * t * ((s + 1) * t + s) + 1;
                case Ease.OutQuart: return 1 - (float)Math.Pow(1 - t, 4);
                default: return 1 - (1 - t) * (1 - t);
            }
        }
    }

    public class Sequence : Tween
    {
        readonly List<(float at, Tween tween)> items = new List<(float, Tween)>();
        float lastStart;

        internal Sequence() => DOTween.Add(this);

        public Sequence Append(Tween tween)
        {
            lastStart = duration;
            return Join(tween);
        }

        /// <summary>Places the tween at the start of the last item appended (tween or interval).</summary>
        public Sequence Join(Tween tween)
        {
            DOTween.Remove(tween);
            items.Add((lastStart, tween));
            duration = Math.Max(duration, lastStart + tween.duration);
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            lastStart = duration;
            duration += interval;
            return this;
        }

        internal override void Apply(float time)
        {
            foreach (var (at, tween) in items)
                if (time >= at) tween.Goto(time - at);
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> playing = new List<Tween>();
        static GameObject runner;

        internal static void Add(Tween tween)
        {
            if (runner == null)
            {
                playing.Clear();
                runner = new GameObject("[DOTween]");
                Object.DontDestroyOnLoad(runner);
                runner.AddComponent<DOTweenComponent>();
            }
            playing.Add(tween);
        }

        internal static void Remove(Tween tween) => playing.Remove(tween);

        public static Sequence Sequence() => new Sequence();

        /// <summary>Stops the tweens of that target; with complete they jump to their end first.</summary>
        public static void Kill(object target, bool complete = false)
        {
            foreach (var tween in playing.Where(t => Equals(t.target, target)).ToList())
            {
                playing.Remove(tween);
                if (complete) tween.Goto(tween.duration);
            }
        }

        internal static void Update(float deltaTime)
        {
            foreach (var tween in playing.ToList())
            {
                if (!playing.Contains(tween)) continue;
                if (tween.target is Object o && o == null)
                {
                    playing.Remove(tween);
                    continue;
                }
                tween.Goto(tween.elapsed + deltaTime);
                if (tween.isComplete) playing.Remove(tween);
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T tween, Ease ease) where T : Tweener
        {
            tween.ease = ease;
            return tween;
        }

        public static T SetTarget<T>(this T tween, object target) where T : Tween
        {
            tween.target = target;
            return tween;
        }

        public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween
        {
            tween.onComplete = action;
            return tween;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this CanvasGroup group, float endValue, float duration) =>
            new Tweener(group, duration, () =>
            {
                float from = group.alpha;
                return t => group.alpha = from + (endValue - from) * t;
            });

        public static Tweener DOScale(this Transform transform, float endValue, float duration) =>
            new Tweener(transform, duration, () =>
            {
                Vector3 from = transform.localScale;
                return t => transform.localScale = from + (new Vector3(endValue, endValue, endValue) - from) * t;
            });

        public static Tweener DOPunchScale(this Transform transform, Vector3 punch, float duration, int vibrato, float elasticity) =>
            new Tweener(transform, duration, () =>
            {
                Vector3 from = transform.localScale;
                return t => transform.localScale = from + punch * Vibration.Punch(t, vibrato, elasticity);
            }) { eased = false };

        /// <summary>
        /// The randomness and snapping arguments are not used here, so every shake follows the same
        /// fixed path of steps a fixed angle apart. DOTween turns each step by a random amount set
        /// by randomness and, with snapping, rounds positions to whole numbers.
        /// </summary>
        public static Tweener DOShakePosition(this Transform transform, float duration, float strength, int vibrato,
            float randomness, bool snapping, bool fadeOut) =>
            new Tweener(transform, duration, () =>
            {
                Vector3 from = transform.localPosition;
                return t => transform.localPosition = from + Vibration.Shake(t, vibrato, fadeOut) * strength;
            }) { eased = false };

        public static void DOKill(this Transform transform, bool complete) => DOTween.Kill(transform, complete);
    }
}

namespace DG.Tweening.Core
{
    /// <summary>The hidden object's component that plays every tween once a frame.</summary>
    public class DOTweenComponent : MonoBehaviour
    {
        void Update() => DOTween.Update(Time.deltaTime);
    }
}

namespace DG.Tweening.Plugins.Options
{
    /// <summary>The offsets of punch and shake tweens at progress t (0 to 1); both end at rest.</summary>
    public static class Vibration
    {
        public static float Punch(float t, int vibrato, float elasticity)
        {
            float wave = (float)Math.Sin(t * vibrato * Math.PI);
            return (wave < 0 ? wave * elasticity : wave) * (1 - t);
        }

        public static Vector3 Shake(float t, int vibrato, bool fadeOut)
        {
            if (t >= 1) return Vector3.zero;
            double angle = Math.Floor(t * vibrato) * 2.39996;
            return new Vector3((float)Math.Cos(angle), (float)Math.Sin(angle), 0) * (fadeOut ? 1 - t : 1);
        }
    }
}
