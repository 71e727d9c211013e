// Engine stand-in: UnityEngine.Keyframe, one key of an AnimationCurve, written from the game's calls.
using System;

namespace UnityEngine
{
    [Serializable]
    public partial struct Keyframe
    {
        public float time;
        public float value;
        // Slopes (value per unit time) entering and leaving the key; an infinite slope makes a step.
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }
    }
}
