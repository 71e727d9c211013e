// Engine stand-in: UnityEngine.UI's graphics (Graphic, MaskableGraphic, Text, Image, RawImage:
// their values are kept, nothing is drawn) and GraphicRaycaster, which hit-tests the graphics of
// its canvas by their rects on the screen.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        /// <summary>The nearest enabled Canvas at or above this graphic.</summary>
        public Canvas canvas
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                    foreach (Canvas c in t.gameObject.GetComponents<Canvas>()) if (c.isActiveAndEnabled) return c;
                return null;
            }
        }

        /// <summary>Whether the graphic takes the ray: the canvas groups above it block raycasts.</summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera) { return isActiveAndEnabled && CanvasGroup.Allow(transform, false); }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = string.Empty;
        public virtual string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] float m_FillAmount = 1f;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        [SerializeField] bool m_IgnoreReversedGraphics = true;

        protected GraphicRaycaster() { }

        Canvas canvas { get { return GetComponent<Canvas>(); } }
        public override Camera eventCamera { get { Canvas c = canvas; return c == null || c.IsOverlay ? null : c.worldCamera; } }

        /// <summary>Appends the canvas's active raycast-target graphics under the pointer, topmost
        /// (drawn last: later in hierarchy order) first. An overlay canvas maps world corners
        /// straight to screen pixels; a camera canvas projects them through its camera.</summary>
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Canvas c = canvas;
            if (c == null || !c.isActiveAndEnabled) return;
            c.rootCanvas.Drive();
            Camera cam = eventCamera;
            Vector2 pos = eventData.position;
            var hits = new List<(Graphic g, int depth)>();
            int depth = 0;
            foreach (Graphic g in c.GetComponentsInChildren<Graphic>())
            {
                if (g.canvas != c) continue;
                int d = depth++;
                if (!g.raycastTarget || !g.IsActive() || g.rectTransform == null) continue;
                if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, pos, cam)) continue;
                if (g.Raycast(pos, cam)) hits.Add((g, d));
            }
            hits.Sort((a, b) => b.depth.CompareTo(a.depth));
            foreach (var (g, _) in hits)
            {
                Transform t = g.transform;
                Vector3 forward = t.rotation * Vector3.forward;
                if (m_IgnoreReversedGraphics && Vector3.Dot(cam == null ? Vector3.forward : cam.transform.rotation * Vector3.forward, forward) <= 0f) continue;
                if (cam != null)
                {
                    Ray ray = cam.ScreenPointToRay(pos);
                    float den = Vector3.Dot(forward, ray.direction);
                    float distance = den == 0f ? 0f : Vector3.Dot(forward, t.position - ray.origin) / den;
                    if (distance < 0f) continue;
                }
                resultAppendList.Add(new RaycastResult { gameObject = g.gameObject });
            }
        }
    }
}
