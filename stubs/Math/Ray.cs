// Engine stand-in: UnityEngine.Ray, the engine's ray (origin plus unit direction), written from the game's calls.
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public partial struct Ray : IFormattable
    {
        Vector3 m_Origin;
        Vector3 m_Direction;

        public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }

        public Vector3 origin { get => m_Origin; set => m_Origin = value; }
        // Always kept normalized, as the engine.
        public Vector3 direction { get => m_Direction; set => m_Direction = value.normalized; }


        public override string ToString() => ToString(null, null);
        public string ToString(string format, IFormatProvider p)
        {
            if (string.IsNullOrEmpty(format)) format = "F1";
            p ??= CultureInfo.InvariantCulture;
            return "Origin: " + m_Origin.ToString(format, p) + ", Dir: " + m_Direction.ToString(format, p);
        }
    }
}
