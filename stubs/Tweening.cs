// Stand-in for DOTween (DG.Tweening): sequences of intervals and callbacks, and Vector3 tweens,
// run by the engine stand-in's frames.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        protected float m_elapsed;

        /// <summary>Advances by dt; false once the tween is over.</summary>
        internal abstract bool Step(float dt);
    }

    public sealed class Sequence : Tween
    {
        private readonly List<(float at, Action callback)> m_callbacks = new List<(float, Action)>();
        private float m_duration;

        public Sequence AppendInterval(float interval)
        {
            m_duration += interval;
            return this;
        }

        public Sequence AppendCallback(Action callback)
        {
            m_callbacks.Add((m_duration, callback));
            return this;
        }

        internal override bool Step(float dt)
        {
            m_elapsed += dt;
            while (m_callbacks.Count > 0 && m_callbacks[0].at <= m_elapsed)
            {
                var callback = m_callbacks[0].callback;
                m_callbacks.RemoveAt(0);
                callback();
            }
            return m_callbacks.Count > 0 || m_elapsed < m_duration;
        }
    }

    internal sealed class Vector3Tween : Tween
    {
        internal Func<Vector3> m_getter;
        internal Action<Vector3> m_setter;
        internal Vector3 m_end;
        internal float m_duration;
        private Vector3? m_start;

        internal override bool Step(float dt)
        {
            m_start ??= m_getter();
            m_elapsed += dt;
            float t = m_duration <= 0 ? 1 : Math.Min(1, m_elapsed / m_duration);
            // Interpolates linearly in this stub, unlike DOTween, whose default ease is OutQuad.
            m_setter(m_start.Value + (m_end - m_start.Value) * t);
            return t < 1;
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> s_tweens = new List<Tween>();

        public static Sequence Sequence()
        {
            var sequence = new Sequence();
            s_tweens.Add(sequence);
            return sequence;
        }

        public static Tween To(Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration)
        {
            var tween = new Vector3Tween { m_getter = getter, m_setter = setter, m_end = endValue, m_duration = duration };
            s_tweens.Add(tween);
            return tween;
        }

        internal static void Step(float dt)
        {
            foreach (var tween in s_tweens.ToArray())
            {
                if (!tween.Step(dt)) s_tweens.Remove(tween);
            }
        }
    }
}
