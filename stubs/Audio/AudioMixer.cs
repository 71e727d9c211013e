// Engine stand-in: UnityEngine.Audio.AudioMixer and AudioMixerGroup. A mixer keeps the exposed
// parameters set on it by name; it has a "Master" group and makes other groups on demand by name.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        List<AudioMixerGroup> m_Groups = new List<AudioMixerGroup>();

        internal AudioMixer() { m_Groups.Add(new AudioMixerGroup("Master", this)); }

        /// <summary>
        /// Any name is stored and true is returned, unlike Unity, which returns false for a name
        /// that is not an exposed parameter of the mixer.
        /// </summary>
        public bool SetFloat(string name, float value) { m_Floats[name] = value; return true; }
        public bool GetFloat(string name, out float value) { return m_Floats.TryGetValue(name, out value); }

        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            if (string.IsNullOrEmpty(subPath)) return m_Groups.ToArray();
            string name = subPath.Substring(subPath.LastIndexOf('/') + 1);
            AudioMixerGroup g = m_Groups.FirstOrDefault(x => x.name == name);
            if (g == null) m_Groups.Add(g = new AudioMixerGroup(name, this));
            return new[] { g };
        }

        internal override void OnCloned(Object original)
        {
            m_Floats = new Dictionary<string, float>(m_Floats);
            m_Groups = m_Groups.Select(x => new AudioMixerGroup(x.name, this)).ToList();
        }
    }

    public class AudioMixerGroup : Object
    {
        internal AudioMixerGroup(string name, AudioMixer mixer) { this.name = name; audioMixer = mixer; }
        public AudioMixer audioMixer { get; private set; }
    }
}
