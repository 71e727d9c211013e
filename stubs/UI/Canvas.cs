// Engine stand-in: UnityEngine.Canvas (camera; a root overlay canvas spans the screen in pixels),
// CanvasGroup and RenderMode.

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1 }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        Camera m_Camera;
        float m_ScaleFactor = 1f;

        internal Canvas() { }

        public Camera worldCamera { get { return m_Camera; } set { m_Camera = value; Drive(); } }
        public bool isRootCanvas { get { return Parent() == null; } }
        public Canvas rootCanvas { get { Canvas c = this; for (Canvas p = Parent(); p != null; p = p.Parent()) c = p; return c; } }

        Canvas Parent()
        {
            for (Transform t = transform?.parent; t != null; t = t.parent)
                foreach (Canvas c in t.gameObject.GetComponents<Canvas>()) if (c.isActiveAndEnabled) return c;
            return null;
        }

        /// <summary>Drawn straight to the screen: overlay mode, or camera mode without a camera.</summary>
        internal bool IsOverlay { get { return m_RenderMode == RenderMode.ScreenSpaceOverlay || m_RenderMode == RenderMode.ScreenSpaceCamera && m_Camera == null; } }

        /// <summary>A root overlay canvas spans the screen: its rect is the screen over the scale
        /// factor, its pivot at the screen's centre, scaled so world units are pixels.</summary>
        internal void Drive()
        {
            if (m_GameObject == null || !isActiveAndEnabled || !isRootCanvas || !IsOverlay || !(transform is RectTransform rt)) return;
            rt.anchorMin = rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(Screen.width, Screen.height) / m_ScaleFactor;
            rt.rotation = Quaternion.identity;
            rt.localScale = new Vector3(m_ScaleFactor, m_ScaleFactor, m_ScaleFactor);
            rt.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
        }
        internal override void OnEngineEnable() { Drive(); }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;

        internal CanvasGroup() { }

        /// <summary>Whether the groups on t and above allow it (interactable or blocksRaycasts).</summary>
        internal static bool Allow(Transform t, bool interaction)
        {
            for (; t != null; t = t.parent)
                foreach (CanvasGroup g in t.gameObject.GetComponents<CanvasGroup>())
                    if (g.isActiveAndEnabled && !(interaction ? g.interactable : g.blocksRaycasts)) return false;
            return true;
        }
    }
}
