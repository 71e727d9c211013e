/*
 * Keeps one persistent instance that holds shared prefabs, shaders, materials and cubemaps for
 * other scripts, publishes blur widths as global shader floats, and caps the frame rate at 30.
 * Every frame it compares the display resolution with the last cached value. On a mismatch, a
 * coroutine sets a full-screen resolution at 80% of the current window size. Five frames later it
 * caches the resulting display resolution for the next comparison.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class GraphicsManager : MonoBehaviour
{
    [Header("Image Effects")]
    public Texture BlurGradient;
    public Shader RadialBlur;
    public Shader Bloom;
    public Material CustomBloomHelper;
    /// <summary>
    /// Set by the first instance to run Start; later copies destroy themselves, so this stays the
    /// one that survives scene loads.
    /// </summary>
    public static GraphicsManager instance { get; private set; }
    /// <summary>
    /// NativeX/NativeY hold the window size read just before the 80% downscale, and
    /// CurrentX/CurrentY hold the display resolution read after it. All start at 0, so the first
    /// Update always sees a mismatch and runs Test.
    /// </summary>
    public static int NativeX { get; private set; }
    public static int NativeY { get; private set; }
    public static int CurrentX { get; private set; }
    public static int CurrentY { get; private set; }

    [Header("Cars")]
    public GameObject CarWheel;
    public GameObject BlurredWheel;
    public GameObject CarBrakes;
    public GameObject Skidmarks;
    public GameObject PlayerSkidmarks;
    public GameObject TireSmoke;
    public GameObject Dust;
    public GameObject BlownSparks;
    public GameObject Sparks;
    public GameObject WreckedChunks;        
    public GameObject EngineSmoke;
    public Material NeonMat;
    public GameObject BackFire;
    public GameObject Nitro;
    [Header("Car Shaders")]
    public Shader gloss;
    public Shader metallic;
    public Shader matte;
    public Shader bakedMatte;
    public Shader pearlescent;
    
    [Header("Shadows")]
    public GameObject BlobShadow;
    public GameObject BlobShadowNoScale;    
    public GameObject OcclusionShadow;
    [Header("Shadows and Effects")]
    [Range(0f, 0.02f)]
    public float ShadowBlur = 0.001f;
    [Range(0f, 0.1f)]
    public float BloomBlur = 0.01f;

    [Header("Flares and Lighting")]
    public GameObject Neon;
    public GameObject RedFlare;
    public GameObject BlueFlare;
    public GameObject WhiteFlare;
    public GameObject HeadLight;
    /// <summary>
    /// SetMaterialReflection instantiates this onto the Sky layer and shows it only while its
    /// cubemaps render.
    /// </summary>
    public GameObject GrayCube;
    public Cubemap BlackCubemap;
    public Cubemap TunnelGloss;
    public Cubemap TunnelMatte;

    [Header("UI")]
    public GameObject RacerAvatar;
    public Material HealthMeter; 
    public Material PowerMeter;  
    public Material NitroMeter;  

    [Header("Mini Map")]
    public GameObject CopFlash;
    public GameObject Racer;
    public GameObject Cop;
    public GameObject Garage;
    public GameObject Repair;
    public GameObject Race;
    [Header("Race Icons")]
    public Material New;        
    public Material Completed;
    public Material UnavailableNew;       
    public Material UnavailableCompleted;

    [Header("Environment")]  
    public GameObject ConcreteBarrier;

    [Header("Misc")]
    public GameObject FinishFlares;
    public GameObject EventIndicator;
    /// <summary>
    /// Divides blur widths in UpdateShadow to get the per-axis step for diagonal samples.
    /// </summary>
    public const float squareRootOfTwo = 1.4142135f; 
    public LayerMask CameraLayerMask;
    /// <summary>
    /// True while Test runs, so Update does not start a second, overlapping coroutine.
    /// </summary>
    private bool Testing;

    // Use this for initialization
    void Start()
    {
        // A second manager, for example one from a reloaded scene, destroys its own GameObject and
        // leaves the existing instance in place.
        if (instance)
        {
            Destroy(gameObject);
            return;
        }

        // Applies to this component's whole GameObject, so every reference above survives scene
        // changes.
        DontDestroyOnLoad(this);
        instance = this;
        UpdateShadow();
        Application.targetFrameRate = 30;
    }



    void Update()
    {
        if (Testing)
        {
            return;
        }

        // Screen.currentResolution is the display mode, while CurrentX/CurrentY were cached by
        // Test; any difference, including the initial zeros, triggers a retest.
        if (Screen.currentResolution.width != CurrentX || Screen.currentResolution.height != CurrentY)
        {
            StartCoroutine(Test());
        }
    }

    IEnumerator Test()
    {      
        Testing = true;
        NativeX = Screen.width;
        NativeY = Screen.height;
        // Example: a 1920x1080 window becomes 1536x864 full screen. RoundToInt keeps odd sizes
        // whole, so 1366 gives 1092.8, which rounds to 1093.
        Screen.SetResolution(Mathf.RoundToInt(NativeX * 0.8f), Mathf.RoundToInt(NativeY * 0.8f), true);
        // The resolution change is not applied at once, so five end-of-frame waits pass before the
        // new display resolution is read back.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        CurrentX = Screen.currentResolution.width;
        CurrentY = Screen.currentResolution.height;
        Testing = false;
    }

	/// <summary>
	/// Start calls this once; later edits to ShadowBlur or BloomBlur reach the shaders only if it
	/// is called again. Diagonal values are divided by √2 so that a step of that size on both axes
	/// spans the straight distance. With the defaults, _ShadowBlurDiagonal ≈ 0.000707, _BlurHalf =
	/// 0.005, _BlurDiagonal ≈ 0.00707 and _BlurDiagonalHalf ≈ 0.00354.
	/// </summary>
	public void UpdateShadow () 
	{        
        Shader.SetGlobalFloat("_ShadowBlur", ShadowBlur);
        Shader.SetGlobalFloat("_ShadowBlurDiagonal", ShadowBlur / squareRootOfTwo);
        Shader.SetGlobalFloat("_BlurHalf", BloomBlur / 2f);
        Shader.SetGlobalFloat("_BlurFull", BloomBlur);
        Shader.SetGlobalFloat("_BlurDiagonal", BloomBlur / squareRootOfTwo);
        Shader.SetGlobalFloat("_BlurDiagonalHalf", 0.5f * BloomBlur / squareRootOfTwo);
    }
}
