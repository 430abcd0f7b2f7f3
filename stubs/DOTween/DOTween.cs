// Stand-in for DOTween (DG.Tweening): linear tweens of UI colours and alphas, run by the frame loop in game time from
// the next frame on, starting from the value the target has then; onComplete is called once at the end, and a tween
// whose target was destroyed stops silently, and so do a target's tweens that DOKill stops.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public class Tweener
    {
        static readonly List<Tweener> _running = new List<Tweener>();

        public TweenCallback onComplete;
        readonly UnityEngine.Object _target;
        readonly float _duration;
        readonly int _createdFrame = Time.frameCount;
        readonly Action _begin;
        readonly Action<float> _apply;
        bool _begun;
        float _elapsed;

        static Tweener() => Engine.OnUpdate += TickAll;

        internal Tweener(UnityEngine.Object target, float duration, Action begin, Action<float> apply)
        {
            _target = target;
            _duration = duration;
            _begin = begin;
            _apply = apply;
            _running.Add(this);
        }

        internal static int Kill(UnityEngine.Object target) => _running.RemoveAll(tween => tween._target == target);

        static void TickAll()
        {
            foreach (var tween in _running.ToArray()) tween.Tick();
        }

        void Tick()
        {
            if (Time.frameCount == _createdFrame || !_running.Contains(this)) return;
            if (_target == null)
            {
                _running.Remove(this);
                return;
            }
            if (!_begun)
            {
                _begun = true;
                _begin();
            }
            _elapsed += Time.deltaTime;
            // Progress is linear, unlike DOTween's default OutQuad ease, so values part-way
            // through a tween differ from the library's.
            float t = _duration > 0f ? Mathf.Clamp01(_elapsed / _duration) : 1f;
            _apply(t);
            if (t < 1f) return;
            _running.Remove(this);
            try
            {
                onComplete?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this Image target, float endValue, float duration) =>
            To(target, duration, () => target.color.a, a => target.color = new Color(target.color.r, target.color.g, target.color.b, a), endValue);

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            To(target, duration, () => target.alpha, a => target.alpha = a, endValue);

        /// <summary>
        /// There is no complete flag here, unlike DOTween's DOKill: killed tweens never reach their
        /// end value or call onComplete.
        /// </summary>
        public static int DOKill(this Component target) => Tweener.Kill(target);

        public static Tweener DOColor(this Image target, Color endValue, float duration)
        {
            var from = default(Color);
            return new Tweener(target, duration, () => from = target.color, t => target.color = Color.Lerp(from, endValue, t));
        }

        static Tweener To(UnityEngine.Object target, float duration, Func<float> get, Action<float> set, float endValue)
        {
            float from = 0f;
            return new Tweener(target, duration, () => from = get(), t => set(Mathf.Lerp(from, endValue, t)));
        }
    }
}
