// Stand-in for a skid-mark renderer script (SkidMarks): keeps the mark sections it is given, up
// to maxMarks (then the oldest are overwritten); AddSkidMark returns the new section's index so
// the next one continues the strip (-1 starts a new strip). Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

public class SkidMarks : MonoBehaviour
{
    public class MarkSection
    {
        public Vector3 pos;
        public Vector3 normal;
        public float intensity;
        public float width;
        public int lastIndex;
    }

    /// <summary>Whether skid marks are drawn at all (the quality settings turn them off).</summary>
    public static bool Enabled = true;

    public int maxMarks = 1024;
    [NonSerialized] public List<MarkSection> marks = new List<MarkSection>();
    [NonSerialized] int m_Next;

    /// <summary>Adds a section at pos on a surface with the given normal, joined to the section
    /// at lastIndex (-1: none). Returns the new section's index, or -1 when intensity is below 0.</summary>
    public int AddSkidMark(Vector3 pos, Vector3 normal, float intensity, int lastIndex, float width)
    {
        if (intensity < 0f) return -1;
        var mark = new MarkSection { pos = pos, normal = normal, intensity = Mathf.Min(intensity, 1f), width = width, lastIndex = lastIndex };
        int index = m_Next;
        if (index < marks.Count) marks[index] = mark;
        else marks.Add(mark);
        m_Next = (m_Next + 1) % Mathf.Max(maxMarks, 1);
        return index;
    }
}
