// Stand-in for Unity's AnimationCurve: keys sorted by time, cubic Hermite between them, clamped outside.
using System;
using System.Linq;

namespace UnityEngine
{
    [Serializable]
    public partial class AnimationCurve
    {
        Keyframe[] m_Keys;

        public AnimationCurve(params Keyframe[] keys) => this.keys = keys;

        public AnimationCurve() : this(new Keyframe[0]) { }

        public Keyframe[] keys
        {
            get => (Keyframe[])m_Keys.Clone();
            set => m_Keys = (value ?? new Keyframe[0]).OrderBy(k => k.time).ToArray();
        }

        public int length => m_Keys.Length;

        public Keyframe this[int index] => m_Keys[index];

        public float Evaluate(float time)
        {
            if (m_Keys.Length == 0) return 0f;
            Keyframe first = m_Keys[0], last = m_Keys[m_Keys.Length - 1];
            if (time <= first.time) return first.value;
            if (time >= last.time) return last.value;
            int i = 1;
            while (m_Keys[i].time < time) i++;
            Keyframe k0 = m_Keys[i - 1], k1 = m_Keys[i];
            float dt = k1.time - k0.time;
            if (dt <= 0f) return k1.value;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            // Plain Hermite only: inWeight and outWeight are never read, whereas Unity bends a
            // segment by its keys' weights when their weightedMode is set.
            float s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * k0.outTangent * dt
                + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * k1.inTangent * dt;
        }
    }
}
