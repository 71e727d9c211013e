// Engine stand-in: UnityEngine.AnimationCurve, a curve of Keyframes evaluated by Hermite interpolation, written from the game's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public partial class AnimationCurve : IEquatable<AnimationCurve>
    {
        readonly List<Keyframe> m_Keys = new List<Keyframe>();

        public WrapMode preWrapMode = WrapMode.ClampForever;
        public WrapMode postWrapMode = WrapMode.ClampForever;

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { if (keys != null) this.keys = keys; }

        // A copy; setting sorts the keys by time.
        public Keyframe[] keys
        {
            get => m_Keys.ToArray();
            set
            {
                m_Keys.Clear();
                if (value != null) m_Keys.AddRange(value);
                m_Keys.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        public float Evaluate(float time)
        {
            int n = m_Keys.Count;
            if (n == 0) return 0f;
            if (n == 1) return m_Keys[0].value;
            float start = m_Keys[0].time, end = m_Keys[n - 1].time, span = end - start;
            if (span > 0f)
            {
                if (time < start) time = WrapTime(time, start, span, preWrapMode);
                else if (time > end) time = WrapTime(time, start, span, postWrapMode);
            }
            if (time <= start) return m_Keys[0].value;
            if (time >= end) return m_Keys[n - 1].value;
            int i = 1;
            while (i < n - 1 && m_Keys[i].time < time) i++;
            return Hermite(m_Keys[i - 1], m_Keys[i], time);
        }

        static float WrapTime(float time, float start, float span, WrapMode mode)
        {
            switch (mode)
            {
                case WrapMode.Loop: return start + Mathf.Repeat(time - start, span);
                case WrapMode.PingPong: return start + Mathf.PingPong(time - start, span);
                default: return time; // clamp
            }
        }

        static float Hermite(Keyframe k0, Keyframe k1, float time)
        {
            float dt = k1.time - k0.time;
            if (dt <= 0f) return k1.value;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value; // stepped
            float u = (time - k0.time) / dt, u2 = u * u, u3 = u2 * u;
            float m0 = k0.outTangent * dt, m1 = k1.inTangent * dt;
            return (2f * u3 - 3f * u2 + 1f) * k0.value + (u3 - 2f * u2 + u) * m0 + (-2f * u3 + 3f * u2) * k1.value + (u3 - u2) * m1;
        }

        // Replaces the key at index; returns its index after re-sorting, or -1 if another key has that time.
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            // When both times are equal, this stub still builds two keys at the same time with
            // zero tangents. Unity instead returns a curve with a single key at timeStart and
            // valueStart.
            float t = timeStart == timeEnd ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, t), new Keyframe(timeEnd, valueEnd, t, 0f));
        }

        public override bool Equals(object o) => o is AnimationCurve c && Equals(c);
        public bool Equals(AnimationCurve other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            if (preWrapMode != other.preWrapMode || postWrapMode != other.postWrapMode || m_Keys.Count != other.m_Keys.Count) return false;
            for (int i = 0; i < m_Keys.Count; i++) if (!m_Keys[i].Equals(other.m_Keys[i])) return false;
            return true;
        }
        public override int GetHashCode()
        {
            int h = m_Keys.Count;
            foreach (var k in m_Keys) h = h * 31 + k.GetHashCode();
            return h;
        }
    }
}
