using UnityEngine;

/// <summary>
/// Sits on cameras and tracks the one now showing the game (current), which world objects fade,
/// face and cull against. The image-effect and distance settings are kept here and carried over to
/// whichever camera becomes current; the current camera's manager turns the camera-facing objects
/// once per frame.
/// </summary>
[RequireComponent(typeof(Camera))]
public class CameraManager : MonoBehaviour
{
    public static Camera current { get; private set; }

    /// <summary>
    /// Null while no camera is current or the current one has been destroyed.
    /// </summary>
    public static Transform TransformCurrent
    {
        get { return current ? current.transform : null; }
    }

    /// <summary>
    /// Velocity of what the camera follows, written by a replay (CarAnimation).
    /// </summary>
    public static Vector3 CameraVelocity;

    /// <summary>
    /// Per-layer cull distances and far clip for the current camera; null and -1 leave the camera's
    /// own values. UpdateDistances applies them.
    /// </summary>
    public static float[] LayerCullDistances;
    public static float customFarClip = -1;

    /// <summary>
    /// Set before Start (WreckCam does it right after AddComponent) to make this camera current
    /// when it starts, and again each time it is re-enabled.
    /// </summary>
    public bool setCurrent;

    // Unset bloom values leave the camera's CustomBloom at its inspector values.
    static float? bloomIntensity;
    static float? bloomThreshold;
    static bool blurEnabled = true;
    static int lastUpdateFrame = -1;

    Camera cam;
    bool started;

    void Awake()
    {
        cam = GetComponent<Camera>();
    }

    void Start()
    {
        started = true;
        // With no current camera yet (a scene just loaded), a live one takes over before any Update
        // asks for it.
        if (setCurrent || (!IsLive(current) && IsLive(cam)))
            SetCurrent(cam);
    }

    void OnEnable()
    {
        if (started && setCurrent)
            SetCurrent(cam);
    }

    public static void SetCurrent(Camera camera)
    {
        current = camera;
        if (!camera)
            return;
        // The current camera always carries a manager, so the per-frame updates keep running in
        // cutscenes too.
        if (!camera.GetComponent<CameraManager>())
            camera.gameObject.AddComponent<CameraManager>();
        ApplyEffects();
        UpdateDistances();
    }

    public static void SetBloomIntensity(float intensity)
    {
        bloomIntensity = intensity;
        ApplyEffects();
    }

    public static void SetBloomThreshold(float threshold)
    {
        bloomThreshold = threshold;
        ApplyEffects();
    }

    /// <summary>
    /// Follows the quality setting (SettingsManager).
    /// </summary>
    public static void ChangeBlurState(bool state)
    {
        blurEnabled = state;
        ApplyEffects();
    }

    public static void UpdateDistances()
    {
        if (!current)
            return;
        if (LayerCullDistances != null)
        {
            // The camera takes exactly one distance per layer (32).
            float[] distances = new float[32];
            System.Array.Copy(LayerCullDistances, distances, Mathf.Min(32, LayerCullDistances.Length));
            current.layerCullDistances = distances;
        }
        if (customFarClip > 0)
            current.farClipPlane = customFarClip;
    }

    static void ApplyEffects()
    {
        if (!current)
            return;
        CustomBloom bloom = current.GetComponent<CustomBloom>();
        if (bloom)
        {
            if (bloomIntensity.HasValue)
                bloom.Intensity = bloomIntensity.Value;
            if (bloomThreshold.HasValue)
                bloom.Threshold = bloomThreshold.Value;
        }
        RadialBlur blur = current.GetComponent<RadialBlur>();
        if (blur)
            blur.enabled = blurEnabled;
    }

    static bool IsLive(Camera camera)
    {
        return camera && camera.isActiveAndEnabled;
    }

    /// <summary>
    /// Runs after the cameras have moved in Update; the camera-facing objects are turned once a
    /// frame, by the current camera's manager.
    /// </summary>
    void LateUpdate()
    {
        // A current camera that was switched off or destroyed hands over to a live one, e.g. the
        // driving views coming back after a cutscene.
        if (!IsLive(current) && IsLive(cam))
            SetCurrent(cam);
        if (current != cam || lastUpdateFrame == Time.frameCount)
            return;
        lastUpdateFrame = Time.frameCount;


        CustomHalo.UpdateAll();
        Billboard.UpdateAll();
        FadingHalo.UpdateHalos();
        FadingHaloCone.UpdateHalos();
    }
}
