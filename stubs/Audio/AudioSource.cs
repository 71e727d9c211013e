// Engine stand-in: UnityEngine.AudioSource, AudioClip, AudioListener and the audio enums. No sound
// is made: values are kept, isPlaying is true from Play until Stop (false while paused), and time
// advances with the unscaled clock while playing (stalled by AudioListener.pause).
using System;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic = 0 }
    public enum AudioVelocityUpdateMode { Auto = 0, Fixed = 1, Dynamic = 2 }

    public sealed class AudioClip : Object
    {
        internal AudioClip() { }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
        public int samples { get; internal set; }
        public int frequency { get; internal set; }
    }

    public class AudioListener : Behaviour
    {
        static bool s_Pause;
        static float s_PausedAt, s_PausedTotal;
        public static float volume { get; set; } = 1f;
        public static bool pause
        {
            get { return s_Pause; }
            set
            {
                if (s_Pause == value) return;
                if (value) s_PausedAt = Time.unscaledTime;
                else s_PausedTotal += Time.unscaledTime - s_PausedAt;
                s_Pause = value;
            }
        }
        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }

        /// <summary>Unscaled seconds that ran while the listener was not paused.</summary>
        internal static float Clock { get { return (s_Pause ? s_PausedAt : Time.unscaledTime) - s_PausedTotal; } }
        internal static void Reset() { s_Pause = false; s_PausedAt = s_PausedTotal = 0f; volume = 1f; }
    }

    public class AudioSource : Behaviour
    {
        float m_Volume = 1f, m_Pitch = 1f;
        [NonSerialized] bool m_Playing, m_Paused;
        [NonSerialized] float m_Offset, m_StartClock;

        internal AudioSource() { }
        public AudioClip clip { get; set; }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public float pitch { get { return m_Pitch; } set { Rebase(); m_Pitch = value; } }
        public bool loop { get; set; }
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float dopplerLevel { get; set; } = 1f;
        public bool playOnAwake { get; set; } = true;
        public bool bypassEffects { get; set; }
        public bool ignoreListenerPause { get; set; }
        public bool ignoreListenerVolume { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        /// <summary>
        /// In this stub isPlaying stays true past the end of the clip and time keeps growing
        /// whether or not loop is set, unlike Unity, where a clip that does not loop stops playing
        /// at its end and a looping one starts over.
        /// </summary>
        public bool isPlaying { get { return m_Playing && !m_Paused; } }
        public float time
        {
            get { return isPlaying ? m_Offset + (Clock - m_StartClock) * m_Pitch : m_Offset; }
            set { m_Offset = Mathf.Max(0f, value); m_StartClock = Clock; }
        }

        public void Play()
        {
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            if (clip == null) return;
            if (m_Playing) m_Offset = 0f;
            m_Playing = true;
            m_Paused = false;
            m_StartClock = Clock;
        }
        public void Stop() { m_Playing = m_Paused = false; m_Offset = 0f; }
        public void Pause()
        {
            if (!isPlaying) return;
            Rebase();
            m_Paused = true;
        }

        float Clock { get { return ignoreListenerPause ? Time.unscaledTime : AudioListener.Clock; } }
        void Rebase() { m_Offset = time; m_StartClock = Clock; }

        internal override void OnEngineEnable() { if (playOnAwake) Play(); }
        internal override void OnEngineDisable() { Stop(); }
    }
}
