/*
 * Draws a screen-space lens flare on a UI canvas. A single instance runs; extra copies destroy
 * themselves in Start. Each LateUpdate checks that the camera faces the sun and the static flag is
 * on. It then places the sun graphic at the projected sun direction, aims and spaces the flare
 * elements, and alternately renders two hidden 2×2 cameras facing the sun. Their targets are
 * exposed to shaders as _FlareBlock1 and _FlareBlock2. Graphic alpha follows the static intensity,
 * and coloured graphics are tinted by FlareColor; DaylightCycle writes both values.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class Flare : MonoBehaviour
{
    public static Flare instance;
    public RectTransform Sun;
    public RectTransform[] Rotating;
    public RectTransform[] Distance;
    public RectTransform[] SunRays;
    private RectTransform CanvasRect;
    public Graphic[] UncoloredGraphics;
    public Graphic[] ColoredGraphics;
    /// <summary>
    /// Colours captured at Start; each frame tints or fades these originals rather than the
    /// already-changed values.
    /// </summary>
    private Color[] colors;
    private Color[] uncoloredColors;
    public static Color FlareColor;
    /// <summary>
    /// Static flag set by Enable/Disable and DaylightCycle, separate from the component's own
    /// enabled property.
    /// </summary>
    public static bool enabled = true;
    private float width;
    private float height;
    public static float intensity = 1f;

    private Camera Cam1;
    private Camera Cam2;
    private RenderTexture rt1;
    private RenderTexture rt2;

    private Transform flareCamera;

    private void Start()
    {
        if (instance)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;

        CanvasRect = GetComponent<RectTransform>();

        colors = new Color[ColoredGraphics.Length];
        for (int i = 0; i < colors.Length; i++)
        {
            colors[i] = ColoredGraphics[i].color;
        }

        uncoloredColors = new Color[UncoloredGraphics.Length];
        for (int i = 0; i < uncoloredColors.Length; i++)
        {
            uncoloredColors[i] = UncoloredGraphics[i].color;
        }

        // Half the screen size in pixels, used as the visible limits for the sun position.
        width = Screen.width / 2;
        height = Screen.height / 2;

        // 2×2 target for a disabled orthographic camera that draws only the Default layer from 0.3
        // to 600; it renders only on explicit Render calls.
        rt1 = new RenderTexture(2, 2, 0);
        rt1.format = RenderTextureFormat.ARGB1555;
        Shader.SetGlobalTexture("_FlareBlock1", rt1);
        Cam1 = new GameObject().AddComponent<Camera>();
        flareCamera = Cam1 .transform;
        Cam1.name = "FlareCamera";
        Cam1.enabled = false;
        Cam1.orthographic = true;
        Cam1.orthographicSize = 1.5f;
        Cam1.cullingMask = 1 << LayerMask.NameToLayer("Default");
        Cam1.nearClipPlane = 0.3f;
        Cam1.farClipPlane = 600;
        Cam1.clearFlags = CameraClearFlags.SolidColor;
        Cam1.backgroundColor = Color.clear;
        Cam1.targetTexture = rt1;
        Cam1.renderingPath = RenderingPath.VertexLit;

        rt2 = new RenderTexture(2, 2, 0);
        rt2.format = RenderTextureFormat.ARGB1555;
        Shader.SetGlobalTexture("_FlareBlock2", rt2);
        Cam2 = new GameObject().AddComponent<Camera>();
        // Parented to the first camera, so this Background-layer camera shares its position and
        // facing, with its range at 400–40000.
        Cam2.transform.parent = flareCamera;
        Cam2.enabled = false;
        Cam2.orthographic = true;
        Cam2.orthographicSize = 1.5f;
        Cam2.cullingMask = 1 << LayerMask.NameToLayer("Background");
        Cam2.nearClipPlane = 400;
        Cam2.farClipPlane = 40000;
        Cam2.clearFlags = CameraClearFlags.SolidColor;
        Cam2.backgroundColor = Color.clear;
        Cam2.targetTexture = rt2;
        Cam2.renderingPath = RenderingPath.VertexLit;
    }

    private void OnDestroy()
    {
        DestroyImmediate(rt1);
        DestroyImmediate(rt2);
        // Only clears instance if this object was it, so destroying a duplicate leaves the active
        // one registered.
        if (instance == this)
        {
            instance = null;
        }
    }

    public static void Disable()
    {
        // Toggles both the canvas object and the static flag that LateUpdate reads.
        if (instance)
        {
            instance.gameObject.SetActive(false);
        }

        enabled = false;
    }

    public static void Enable()
    {
        if (instance)
        {
            instance.gameObject.SetActive(true);
        }

        enabled = true;
    }

    private int render = 0;

    private void LateUpdate()
    {
        // The local enabled shadows the inherited property. The dot product is negative when the
        // camera looks against the light direction, that is, toward the sun.
        bool enabled = Vector3.Dot(CameraManager.TransformCurrent.forward, DaylightCycle.instance.Light.forward) < 0 && Flare.enabled;
        if (enabled)
        {
            flareCamera.position = CameraManager.TransformCurrent.position;
            flareCamera.forward = -DaylightCycle.instance.Light.forward;

            // Counts 1, 2, 3, 4 and then resets, so each camera renders once every four frames,
            // two frames apart.
            render++;
            if (render == 1)
            {
                Cam1.Render();
            }

            if (render == 3)
            {
                Cam2.Render();
            }

            if (render >= 4)
            {
                render = 0;
            }

            // A point 3 units toward the sun is projected into viewport 0–1 and shifted to canvas
            // coordinates centred at the middle. For example, v = (0.75, 0.5) on a 1920×1080
            // canvas gives pos (480, 0).
            Vector2 v = CameraManager.current.WorldToViewportPoint(CameraManager.TransformCurrent.position - 3 * DaylightCycle.instance.Light.forward);

            Vector2 pos = new Vector2(v.x * CanvasRect.sizeDelta.x - CanvasRect.sizeDelta.x * 0.5f, v.y * CanvasRect.sizeDelta.y - CanvasRect.sizeDelta.y * 0.5f);
            Sun.anchoredPosition = pos;

            // A sun position outside the half-screen limits hides the graphics as well.
            enabled = enabled && pos.x > -width && pos.y > -height && pos.x < width && pos.y < height;

            for (int i = 0; i < Rotating.Length; i++)
            {
                Rotating[i].LookAt(Sun);
            }

            for (int i = 0; i < SunRays.Length; i++)
            {
                // Rays are spread 360 / N degrees apart, with integer division, plus an offset of
                // pos.x/3 + pos.y/3 so they turn as the sun moves.
                SunRays[i].eulerAngles = new Vector3(0, 0, pos.x / 3 + pos.y / 3 + (360 / SunRays.Length) * i);
            }

            float distance = pos.magnitude;

            // Element i sits at (i+1)/N of the sun's distance along local Y. With N = 4 and
            // distance 400, that is 100, 200, 300 and 400.
            for (int i = 0; i < Distance.Length; i++)
            {
                float value = i + 1;
                value /= Distance.Length;
                value *= distance;
                Distance[i].localPosition = new Vector3(0, value, 0);
            }
        }

        // Runs even when the facing check fails, so the graphics are hidden and their alpha
        // follows intensity.
        for (int i = 0; i < UncoloredGraphics.Length; i++)
        {
            UncoloredGraphics[i].enabled = enabled;
            Color c = uncoloredColors[i];
            c.a = Flare.intensity * c.a;
            UncoloredGraphics[i].color = c;
        }

        for (int i = 0; i < ColoredGraphics.Length; i++)
        {
            ColoredGraphics[i].enabled = enabled;
            Color c = FlareColor * colors[i];
            c.a *= intensity;
            ColoredGraphics[i].color = c;
        }
    }
}
