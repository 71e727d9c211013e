// Engine stand-in: UnityEngine.ParticleSystem. The modules are views whose values are kept on the
// system; Play/Stop/Clear/Emit keep the playing state and count emitted particles (none
// are simulated). The system's clock runs on game time from Play.
using System;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        /// <summary>
        /// Only the constant mode is held here. Unity's MinMaxCurve also carries a mode, curves and
        /// a min/max pair.
        /// </summary>
        public struct MinMaxCurve
        {
            public float constant { get; set; }
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct MinMaxGradient
        {
            public Color color { get; set; }
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        public struct MainModule
        {
            readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem system) { m_System = system; }
            public float duration { get { return m_System.m_Duration; } set { m_System.m_Duration = value; } }
            public bool prewarm { get { return m_System.m_Prewarm; } set { m_System.m_Prewarm = value; } }
            public MinMaxGradient startColor { get { return m_System.m_StartColor; } set { m_System.m_StartColor = value; } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem m_System;
            internal EmissionModule(ParticleSystem system) { m_System = system; }
            public bool enabled { get { return m_System.m_EmissionEnabled; } set { m_System.m_EmissionEnabled = value; } }
            [Obsolete("rate property is deprecated. Use rateOverTime or rateOverDistance instead.")]
            public MinMaxCurve rate { get { return m_System.m_Rate; } set { m_System.m_Rate = value; } }
        }

        float m_Duration = 5f;
        bool m_Loop = true, m_Prewarm, m_PlayOnAwake = true, m_EmissionEnabled = true;
        MinMaxCurve m_StartLifetime = 5f, m_Rate = 10f;
        MinMaxGradient m_StartColor = Color.white;
        [NonSerialized] bool m_Playing, m_Paused;
        [NonSerialized] float m_Time, m_ClockStart;
        [NonSerialized] int m_Count;

        internal ParticleSystem() { }

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        [Obsolete("startColor property is deprecated. Use main.startColor instead.")]
        public Color startColor { get { return m_StartColor.color; } set { m_StartColor = value; } }

        /// <summary>Seconds since Play (wrapping at duration when looping), stopped while paused.</summary>
        public float time
        {
            get { return m_Loop && m_Duration > 0f ? Elapsed % m_Duration : Mathf.Min(Elapsed, m_Duration); }
            set { m_Time = value; m_ClockStart = Time.time; }
        }
        float Elapsed { get { return m_Time + (m_Playing && !m_Paused ? Time.time - m_ClockStart : 0f); } }
        /// <summary>A one-shot system plays on until its last particle's lifetime has run out.</summary>
        bool Ended { get { return !m_Loop && Elapsed >= m_Duration + m_StartLifetime.constant; } }

        public bool isPlaying { get { return m_Playing && !m_Paused && !Ended; } }
        public int particleCount { get { return m_Count; } }

        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            if (m_Paused) { m_Paused = false; m_ClockStart = Time.time; }
            else if (!isPlaying) { m_Time = 0f; m_ClockStart = Time.time; }
            m_Playing = true;
            if (withChildren) foreach (ParticleSystem p in Children()) p.Play(false);
        }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren)
        {
            m_Playing = false;
            m_Paused = false;
            m_Time = 0f;
            if (withChildren) foreach (ParticleSystem p in Children()) p.Stop(false);
        }
        public void Clear(bool withChildren)
        {
            m_Count = 0;
            if (withChildren) foreach (ParticleSystem p in Children()) p.Clear(false);
        }
        /// <summary>
        /// Only a counter grows and no particle is made. In Unity, particleCount falls again as
        /// emitted particles die. Here it stays until Clear or disabling resets it.
        /// </summary>
        public void Emit(int count) { m_Count += Math.Max(count, 0); }

        ParticleSystem[] Children()
        {
            return Array.FindAll(GetComponentsInChildren<ParticleSystem>(true), p => p != this);
        }

        internal override void OnEngineEnable() { if (m_PlayOnAwake) Play(false); }
        internal override void OnEngineDisable() { Stop(false); Clear(false); }
    }
}
