/*
 * Drives the car showroom scene. Start reads the saved quality level, zeroes the shared
 * customization values, builds quality-sized render textures and schedules timed renders of two
 * display screens and their secondary views. Those cameras are disabled and rendered on demand.
 * Each render pass turns the scene lights off around its render and swaps the global _CarCube,
 * then sets it back to the live or fallback cube depending on isHD. LateUpdate cycles a neon
 * colour and refreshes one face of a live reflection cubemap per frame. OnDestroy frees the
 * textures and restores the reflection materials' original values.
 */
using UnityEngine;
using System.Collections.Generic;

public class Showroom : MonoBehaviour {
    /// <summary>
    /// Set true in Start and false in OnDestroy.
    /// </summary>
    public static bool IsShowroom = false;
    [Header("Neon")]
    public Material Neon;
    public Light[] lights;
    [Header("Screens")]
    public Material background;
    public Cubemap SecondaryBackground;
    public Shader SecondaryShader;
    public Material LineMaterial;
    public Camera secondaryCamera1;
    public Camera secondaryCamera2;
    [Header("Screen 1")]
    public Material Screen;
    public Material SecondaryScreen;
    public Camera[] cameras;
	public Cubemap cubemap;
    RenderTexture rt1;
    RenderTexture rt_1;
    /// <summary>
    /// Index of the camera last drawn by RenderScreen1. It is advanced before use.
    /// </summary>
    int sc1counter;
    [Header("Screen 2")]
    public Material m_Screen;
    public Material m_secondaryScreen;
    public Camera[] m_Cameras;
    public Cubemap m_Cubemap;
    RenderTexture rt2;
    RenderTexture rt_2;
    int sc2counter;
    [Header("Car Reflections")]
    Transform t;

    [Header("Reflections")]
    public Camera reflectionCamera;
    RenderTexture reflection;
    public Cubemap FallbackCarReflection;
    public Cubemap FallbackGroundReflection;
    public Shader GroundShader;
    public Shader FallbackGroundShader;
    public Material[] ReflectionMaterials;
    public Vector3 ReflectionCenter;
    /// <summary>
    /// True when the saved quality level is 4 or higher. It selects the live reflection cubemap
    /// over the fallback.
    /// </summary>
    bool isHD;
    /// <summary>
    /// Car index at the last RenderSecondary pass. Starting at -1 makes the first call render
    /// unless the chooser index is also -1.
    /// </summary>
    private int lastCar = -1;
    private int FacesPerFrame = 3;
    // Use this for initialization
    void Start() {
        // A missing key reads as 0, which gives the lowest settings: 128 rows, no blur and no HD.
        int quality = PlayerPrefs.GetInt("Quality Level");
        isHD = quality >= 4;
        CameraManager.ChangeBlurState(quality >= 3);
        CameraManager.SetBloomIntensity(0.8f);
        CameraManager.SetBloomThreshold(0.9f);
        IsShowroom = true;
        ApplyCustomizations.Gears = new CarPhysics.Gear[0];
        ApplyCustomizations.ReplaceGears = false;
        ApplyCustomizations.GearRatio = 0.5f;
        ApplyCustomizations.RestrictorPlate = 0;

        float d = 0f;
        ApplyCustomizations.NitroPower = d;
        ApplyCustomizations.Power = d;
        ApplyCustomizations.Nitro = d;
        ApplyCustomizations.Clutch = d;
        ApplyCustomizations.Braking = d;
        ApplyCustomizations.Grip = d;

        t = transform;
        Time.timeScale = 1;

        // Screen height by quality: 0–1 gives 128, 2–3 gives 256, and 4 or more gives 512.
        // Textures are twice as wide, so quality 2 yields 512x256.
        int computedResolution = 512;
        if (quality <= 1) {
            computedResolution = 128;
        }
        else if (quality <= 3) {
            computedResolution = 256;
        }

        rt1 = new RenderTexture(2 * computedResolution, computedResolution, 16);
        rt1.wrapMode = TextureWrapMode.Clamp;
        rt1.filterMode = FilterMode.Point;
        for (int i = 0; i < cameras.Length; i++)
        {
            // Disabled so these cameras draw only when RenderScreen1 calls Render. All of them
            // share one target texture.
            cameras[i].enabled = false;
            cameras[i].targetTexture = rt1;
        }

        Screen.SetTexture("_MainTex", rt1);

        rt2 = new RenderTexture(computedResolution * 2, computedResolution, 16);
        rt2.wrapMode = TextureWrapMode.Clamp;
        rt2.filterMode = FilterMode.Point;
        for (int i = 0; i < m_Cameras.Length; i++)
        {
            m_Cameras[i].enabled = false;
            m_Cameras[i].targetTexture = rt2;
        }

        m_Screen.SetTexture("_MainTex", rt2);

        // Secondary views are capped at 256 rows: at quality 5 the main screens are 1024x512 and
        // the secondary ones 512x256.
        computedResolution = Mathf.Min(256, computedResolution);
        rt_1 = new RenderTexture(computedResolution * 2, computedResolution, 16);
        rt_1.wrapMode = TextureWrapMode.Clamp;
        rt_1.filterMode = FilterMode.Point;

        SecondaryScreen.SetTexture("_MainTex", rt_1);
        InvokeRepeating("RenderScreen1", 0f, 1f);

        rt_2 = new RenderTexture(computedResolution * 2, computedResolution, 16);
        rt_2.wrapMode = TextureWrapMode.Clamp;
        rt_2.filterMode = FilterMode.Point;

        m_secondaryScreen.SetTexture("_MainTex", rt_2);
        // One early call fills screen 2 at once. The repeat starts at 0.5 s, so screen 2 updates
        // half a second out of step with screen 1.
        Invoke("RenderScreen2", 0.01f);
        InvokeRepeating("RenderScreen2", 0.5f, 1f);

        reflectionCamera.transform.position = new Vector3(0, 0.75f, 0);
        reflectionCamera.enabled = false;
        reflection = new RenderTexture(256, 256, 0);
        reflection.dimension = UnityEngine.Rendering.TextureDimension.Cube;
        // FindObjectsOfTypeAll also returns inactive objects. Only renderers under a root named
        // CarModels get a Wireframe, and RenderSecondary later toggles these.
        MeshRenderer[] meshRenderers = Resources.FindObjectsOfTypeAll<MeshRenderer>();
        for (int i = 0; i < meshRenderers.Length; i++) {
            if (meshRenderers[i].gameObject.transform.root.name != "CarModels")
                continue;
            Wireframe w = meshRenderers[i].gameObject.AddComponent<Wireframe>();
            w.lineMaterial = LineMaterial;
            w.lineWidth = 1;
            w.size = 1;
            wireframes.Add(w);
        }
        secondaryCamera1.targetTexture = rt_1;
        secondaryCamera2.targetTexture = rt_2;
        // Runs every second from 0.25 s, plus once right away. RenderSecondary skips its work
        // unless the chosen car changed.
        InvokeRepeating("RenderSecondary", 0.25f, 1);
        Invoke("RenderSecondary", 0.01f);

        // Snapshots each reflection material's original cube and bounds center before anything
        // overwrites them, so the low-quality branch and OnDestroy can restore them.
        Centers = new Vector4[ReflectionMaterials.Length];
        CubeTextures = new Texture[ReflectionMaterials.Length];

        
        for (int i = 0; i < Centers.Length; i++) {
            Centers[i] = ReflectionMaterials[i].GetVector("_BoundsCenter");
            CubeTextures[i] = ReflectionMaterials[i].GetTexture("_Cube");
        }

        // HD points every reflection material at the live cubemap centred on ReflectionCenter.
        // Otherwise the snapshot values are written back.
        if(isHD)
            for (int i = 0; i < ReflectionMaterials.Length; i++) {
                ReflectionMaterials[i].SetTexture("_Cube", reflection);
                ReflectionMaterials[i].SetVector("_BoundsCenter", new Vector4(ReflectionCenter.x, ReflectionCenter.y, ReflectionCenter.z, 0));
            }
        else
            for (int i = 0; i < ReflectionMaterials.Length; i++) {
                ReflectionMaterials[i].SetTexture("_Cube", CubeTextures[i]);
                ReflectionMaterials[i].SetVector("_BoundsCenter", Centers[i]);
            }
    }
    List<Wireframe> wireframes = new List<Wireframe>();
    void OnDestroy() {
        IsShowroom = false;
        DestroyImmediate(rt1);
        DestroyImmediate(rt2);
        DestroyImmediate(reflection);
        DestroyImmediate(rt_1);
        DestroyImmediate(rt_2);
        // Puts the materials back as they were, because changes made through them outlive this
        // object. Centers stays null only if no Start has filled it.
        if (Centers != null) {
            for (int i = 0; i < ReflectionMaterials.Length; i++) {
                ReflectionMaterials[i].SetTexture("_Cube", CubeTextures[i]);
                ReflectionMaterials[i].SetVector("_BoundsCenter", Centers[i]);
            }
        }
    }

    /// <summary>
    /// Static, so the snapshot is not tied to one instance.
    /// </summary>
    static Vector4[] Centers;
    static Texture[] CubeTextures;

    void RenderScreen1() {
        sc1counter++;
        // Wraps to 0. With three cameras the order is 1, 2, 0, 1 and so on.
        if (sc1counter >= cameras.Length)
            sc1counter = 0;
        Camera cam = cameras[sc1counter];
        // Switches the car reflection and the backdrop to this screen's cubemap for this render
        // only.
        Shader.SetGlobalTexture("_CarCube", cubemap);

        background.SetTexture("_Tex", cubemap);
        // The lights are off during this render, so they do not affect the screen image. They are
        // switched back on right after.
        for (int i = 0; i < lights.Length; i++)
            lights[i].enabled = false;
        cam.Render();
        for (int i = 0; i < lights.Length; i++)
            lights[i].enabled = true;
        // Restores the global car reflection for the main view: the live cube in HD, the fallback
        // otherwise.
        if (!isHD)
            Shader.SetGlobalTexture("_CarCube", FallbackCarReflection);
        else
            Shader.SetGlobalTexture("_CarCube", reflection);
    }

    void RenderSecondary() {
        // Same car as last time, so the secondary textures are already current.
        if (lastCar == CarChooser.instance.index) {
            return;
        }
        lastCar = CarChooser.instance.index;

        background.SetTexture("_Tex", SecondaryBackground);

        for (int i = 0; i < lights.Length; i++)
            lights[i].enabled = false;

        // Sets each Wireframe's flags for the secondary cameras, then puts them back so the main
        // view draws as before.
        for (int i = 0; i < wireframes.Count; i++) {
            wireframes[i].render_mesh_normaly = false;
            wireframes[i].render_lines_1st = true;
            wireframes[i].render_lines_2nd = true;
            wireframes[i].render_lines_3rd = true;
        }
        secondaryCamera1.Render();
        secondaryCamera2.Render();

        for (int i = 0; i < wireframes.Count; i++) {
            wireframes[i].render_mesh_normaly = true;
            wireframes[i].render_lines_1st = false;
            wireframes[i].render_lines_2nd = false;
            wireframes[i].render_lines_3rd = false;
        }

        for (int i = 0; i < lights.Length; i++)
            lights[i].enabled = true;

        if (!isHD)
            Shader.SetGlobalTexture("_CarCube", FallbackCarReflection);
        else
            Shader.SetGlobalTexture("_CarCube", reflection);
    }

    /// <summary>
    /// Mirrors RenderScreen1 for the second screen, cycling m_Cameras with its own counter and
    /// using m_Cubemap.
    /// </summary>
    void RenderScreen2() {
        sc2counter++;
        if (sc2counter >= m_Cameras.Length)
            sc2counter = 0;
        Camera cam = m_Cameras[sc2counter];
        Shader.SetGlobalTexture("_CarCube", m_Cubemap);

        background.SetTexture("_Tex", m_Cubemap);
        for (int i = 0; i < lights.Length; i++)
            lights[i].enabled = false;
        cam.Render();
        for (int i = 0; i < lights.Length; i++)
            lights[i].enabled = true;

        if (!isHD)
            Shader.SetGlobalTexture("_CarCube", FallbackCarReflection);
        else
            Shader.SetGlobalTexture("_CarCube", reflection);
    }

    int renderTimes = 0;
    void LateUpdate() {
        // The fractional part of time/4 repeats every 4 seconds. At 6 s, v is 1.5 and the first
        // HSB component is 0.5. The lights copy the resulting neon colour.
        float v = Time.time / 4f;
        Neon.color = HSBColor.ToColor(new HSBColor(v - Mathf.Floor(v), 1, 1));
        for (int i = 0; i < lights.Length; i++) {
            lights[i].color = Neon.color;
        }
        // % binds tighter than <<, so the mask is 1 << (renderTimes % 6). That renders one cube
        // face per frame and all six every six frames. At renderTimes 8 the mask is 4.
        reflectionCamera.RenderToCubemap(reflection, 1 << renderTimes % 6);
        renderTimes++;
    }
}
