// Engine stand-in: UnityEngine.RectTransform (the UI's transform: anchors, pivot, size, rect and
// corners) and RectTransformUtility.

namespace UnityEngine
{
    // Simplification: the stand-in keeps localPosition (Transform's own state) as the truth and
    // derives anchoredPosition from it: anchoredPosition is the pivot's offset from the anchor
    // reference point (the anchors interpolated by the pivot, within the parent RectTransform's
    // rect). With anchors at the parent's centre that is localPosition.xy. Setting anchors or the
    // pivot keeps anchoredPosition, as the engine does; but a parent that changes size keeps its
    // children's localPosition (the engine would keep their anchoredPosition).
    public sealed class RectTransform : Transform
    {
        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_SizeDelta = new Vector2(100f, 100f);
        Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        internal RectTransform() { }

        Vector2 ParentSize() { return parent is RectTransform p ? p.rect.size : Vector2.zero; }
        Vector2 AnchorReference()
        {
            if (!(parent is RectTransform p)) return Vector2.zero;
            Rect r = p.rect;
            Vector2 a = m_AnchorMin + Vector2.Scale(m_AnchorMax - m_AnchorMin, m_Pivot);
            return r.position + Vector2.Scale(r.size, a);
        }

        public Rect rect
        {
            get
            {
                Vector2 size = Vector2.Scale(ParentSize(), m_AnchorMax - m_AnchorMin) + m_SizeDelta;
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }
        public Vector2 anchoredPosition
        {
            get { Vector3 p = localPosition; return new Vector2(p.x, p.y) - AnchorReference(); }
            set { Vector2 r = AnchorReference(); localPosition = new Vector3(r.x + value.x, r.y + value.y, localPosition.z); }
        }
        public Vector2 anchorMin { get { return m_AnchorMin; } set { Vector2 a = anchoredPosition; m_AnchorMin = value; anchoredPosition = a; } }
        public Vector2 anchorMax { get { return m_AnchorMax; } set { Vector2 a = anchoredPosition; m_AnchorMax = value; anchoredPosition = a; } }
        public Vector2 pivot { get { return m_Pivot; } set { Vector2 a = anchoredPosition; m_Pivot = value; anchoredPosition = a; } }
        public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }

        /// <summary>Corners in order bottom-left, top-left, top-right, bottom-right.</summary>
        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4) { Debug.LogError("Calling GetLocalCorners with an array that is null or has less than 4 elements."); return; }
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4) { Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements."); return; }
            GetLocalCorners(fourCornersArray);
            Matrix4x4 m = localToWorldMatrix;
            for (int i = 0; i < 4; i++) fourCornersArray[i] = m.MultiplyPoint3x4(fourCornersArray[i]);
        }
    }

    public sealed class RectTransformUtility
    {
        RectTransformUtility() { }

        /// <summary>The rect's corners on the screen: straight from world space with no camera
        /// (an overlay canvas), else through the camera.</summary>
        internal static Vector3[] ScreenCorners(RectTransform rect, Camera cam)
        {
            var c = new Vector3[4];
            rect.GetWorldCorners(c);
            if (cam != null) for (int i = 0; i < 4; i++) c[i] = cam.WorldToScreenPoint(c[i]);
            return c;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (rect == null) return false;
            Vector3[] c = ScreenCorners(rect, cam);
            if (cam != null && (c[0].z < 0f || c[1].z < 0f || c[2].z < 0f || c[3].z < 0f)) return false;
            // Inside the screen quad when the point is on the same side of all four edges.
            int sign = 0;
            for (int i = 0; i < 4; i++)
            {
                Vector3 a = c[i], b = c[(i + 1) % 4];
                float cross = (b.x - a.x) * (screenPoint.y - a.y) - (b.y - a.y) * (screenPoint.x - a.x);
                int s = cross > 0f ? 1 : cross < 0f ? -1 : 0;
                if (s == 0) continue;
                if (sign == 0) sign = s;
                else if (s != sign) return false;
            }
            return sign != 0;
        }
    }
}
