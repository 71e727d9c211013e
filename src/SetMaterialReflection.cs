/*
 * Owns the reflection cubemaps that shaders read through global texture names. Start copies
 * inspector defaults into statics and globals and builds a disabled camera that sees only the Sky
 * layer. It also creates a 256-pixel gloss and a 16-pixel matte cube render texture. After a few
 * frames it renders both textures fully, and from then on, every half second, RenderCams refreshes
 * one face of one of them. LateUpdate turns _SpecRot with the directional light, and the static
 * Assign methods swap globals, some of them skipping the scene named Menu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SetMaterialReflection : MonoBehaviour
{
    public Cubemap m_DefaultCubemap;
    public Cubemap m_DefaultSpec;
    public Cubemap m_DefaultMetallic;
    public Cubemap m_DefaultMatte;

    public static Cubemap DefaultSpec;
    public static Cubemap DefaultCubemap;
    public static Cubemap DefaultMatte;
    public static Cubemap DefaultMetallic;
    private Transform light;
    private static Camera cam;
    static RenderTexture gloss;
    static RenderTexture matte;
    static bool m_isRealtime;
    /// <summary>
    /// Static step 0–11 for RenderCams; even values refresh gloss and odd values refresh matte.
    /// </summary>
    static int counter;

    public static RenderTexture renderTexture = null;
    static MeshRenderer grayCube;

    /// <summary>
    /// Setting either value points _CarCube at gloss outside the Menu scene, because gloss is a
    /// RenderTexture and selects that AssignCubemap overload. The stored flag is what
    /// AssignCubemap(Cubemap) checks.
    /// </summary>
    public static bool isRealtimeReflection
    {
        get { return m_isRealtime; }

        set
        {
            m_isRealtime = value;
            AssignCubemap(gloss);
        }
    }

    IEnumerator Start()
    {
        light = GameObjectExtension.Find("Directional Light").transform;


        if (m_DefaultCubemap)
        {
            DefaultCubemap = m_DefaultCubemap;
        }

        if (m_DefaultMatte)
        {
            DefaultMatte = m_DefaultMatte;
            Shader.SetGlobalTexture("_MatteCube", DefaultMatte);
        }

        if (m_DefaultSpec)
        {
            DefaultSpec = m_DefaultSpec;
            ChangeDefaultSpec(DefaultSpec);
        }

        if (m_DefaultMetallic)
        {
            DefaultMetallic = m_DefaultMetallic;
            Shader.SetGlobalTexture("_MetallicCube", m_DefaultMetallic);
        }

        // Disabled so it never renders on its own; it draws only through RenderToCubemap, and only
        // Sky-layer objects between 100 and 40000 units away.
        cam = new GameObject().AddComponent<Camera>();
        cam.cullingMask = 1 << LayerMask.NameToLayer("Sky");
        cam.enabled = false; //make sure camera component is disabled


        cam.farClipPlane = 40000;
        cam.nearClipPlane = 100;

        // The static textures survive a scene change, so any left by an earlier instance are
        // destroyed before being replaced.
        if (gloss != null)
        {
            DestroyImmediate(gloss);
        }
        // Needs GraphicsManager.instance to exist already.
        GameObject g = Instantiate(GraphicsManager.instance.GrayCube);
        g.layer = LayerMask.NameToLayer("Sky");
        grayCube = g.GetComponent<MeshRenderer>();
        grayCube.enabled = false;

        gloss = new RenderTexture(256, 256, 0);
        gloss.dimension = UnityEngine.Rendering.TextureDimension.Cube;
        gloss.hideFlags = HideFlags.HideAndDontSave;


        if (matte != null)
        {
            DestroyImmediate(matte);
        }
        matte = new RenderTexture(16, 16, 0);
        matte.dimension = UnityEngine.Rendering.TextureDimension.Cube;
        matte.hideFlags = HideFlags.HideAndDontSave;
        // Replaces the DefaultMatte global set above with the live 16-pixel texture.
        Shader.SetGlobalTexture("_MatteCube", matte);

        Shader.SetGlobalTexture("_DefCube", gloss);

        // Four frames pass before the first render. Then gloss is rendered alone, and a frame
        // later both textures are rendered at the current camera position.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        cam.RenderToCubemap(gloss);
        yield return new WaitForEndOfFrame();
        RenderEnvironmentMaps();
        // Each call refreshes one face, so both textures are fully redrawn every 12 calls, about
        // every 6 seconds.
        InvokeRepeating("RenderCams", 0.5f, 0.5f);
    }

    /// <summary>
    /// Requires Start to have created cam, grayCube, gloss and matte; it captures all six faces of
    /// both at CameraManager's current position.
    /// </summary>
    public static void RenderEnvironmentMaps()
    {
        grayCube.enabled = true;
        cam.transform.position = CameraManager.TransformCurrent.position;
        grayCube.transform.position = cam.transform.position;
        cam.RenderToCubemap(gloss);
        cam.RenderToCubemap(matte);
        grayCube.enabled = false;
    }

    private void RenderCams()
    {
        cam.transform.position = CameraManager.TransformCurrent.position;
        grayCube.enabled = true;
        grayCube.transform.position = cam.transform.position;

        // The face mask is 1 << (counter / 2), covering faces 0–5 in order. Example: counter 7
        // renders face 1 << 3 into matte, and counter 11 falls to default and renders face 1 << 5
        // into matte.
        switch (counter)
        {
            case 0:
                cam.RenderToCubemap(gloss, 1 << 0);
                break;
            case 1:
                cam.RenderToCubemap(matte, 1 << 0);
                break;
            case 2:
                cam.RenderToCubemap(gloss, 1 << 1);
                break;
            case 3:
                cam.RenderToCubemap(matte, 1 << 1);
                break;
            case 4:
                cam.RenderToCubemap(gloss, 1 << 2);
                break;
            case 5:
                cam.RenderToCubemap(matte, 1 << 2);
                break;
            case 6:
                cam.RenderToCubemap(gloss, 1 << 3);
                break;
            case 7:
                cam.RenderToCubemap(matte, 1 << 3);
                break;
            case 8:
                cam.RenderToCubemap(gloss, 1 << 4);
                break;
            case 9:
                cam.RenderToCubemap(matte, 1 << 4);
                break;
            case 10:
                cam.RenderToCubemap(gloss, 1 << 5);
                break;
            default:
                cam.RenderToCubemap(matte, 1 << 5);
                break;
        }

        grayCube.enabled = false;
        counter++;
        if (counter > 11)
        {
            counter = 0;
        }
    }

    public static void ChangeDefaultSpec(Cubemap spec)
    {
        if (SceneManager.GetActiveScene().name != "Menu")
        {
            DefaultSpec = spec;
            Shader.SetGlobalTexture("_SpecCube", spec);
        }
    }

    /// <summary>
    /// Outside Menu, replaces any earlier realtime texture with a size×size float cubemap and
    /// publishes it as _CarCube and to RealtimeReflection. Setting the flag first briefly points
    /// _CarCube at gloss before it is overwritten. Returns null in Menu.
    /// </summary>
    public static RenderTexture GenerateNewCubeMap(int size)
    {
        if (SceneManager.GetActiveScene().name != "Menu")
        {
            isRealtimeReflection = true;
            if (renderTexture)
            {
                DestroyImmediate(renderTexture);
            }


            renderTexture = new RenderTexture(size, size, 0);
            renderTexture.name = "RealtimeCubemap";
            renderTexture.format = RenderTextureFormat.ARGBFloat;
            renderTexture.isCubemap = true;
            renderTexture.isPowerOfTwo = true;
            Shader.SetGlobalTexture("_CarCube", renderTexture);
            RealtimeReflection.CubeMap = renderTexture;
            return renderTexture;
        }
        return null;
    }

    void LateUpdate()
    {
        Matrix4x4 matrix = new Matrix4x4();
        Vector3 rot = light.rotation.eulerAngles;
        // Inside a tunnel the matrix is identity, so reflections stop turning with the light.
        if (TunnelEcho.isInTunnel)
        {
            matrix.SetTRS(Vector3.zero, Quaternion.identity, Vector3.one);
        }
        else
        {
            matrix.SetTRS(Vector3.zero, Quaternion.Euler(rot), new Vector3(1, 1, 1));
        }

        // Runs after every Update, so this value replaces anything RotateCubemap wrote to _SpecRot
        // in the same frame.
        Shader.SetGlobalMatrix("_SpecRot", matrix);
    }

    public static void AssignDefaultCubemap()
    {
        Shader.SetGlobalTexture("_CarCube", gloss);
    }

    public static void AssignDefaultMatte()
    {
        Shader.SetGlobalTexture("_MatteCube", matte);
    }
    
    /// <summary>
    /// Skipped while realtime reflection is on, so the realtime texture stays bound; otherwise the
    /// given cubemap is bound and any realtime texture is released.
    /// </summary>
    public static void AssignCubemap(Cubemap cubemap)
    {
        if (SceneManager.GetActiveScene().name != "Menu")
        {
            if (!isRealtimeReflection)
            {
                Shader.SetGlobalTexture("_CarCube", cubemap);
                DestroyImmediate(renderTexture);
            }
        }
    }

    public static void AssignCubemap(RenderTexture cubemap)
    {
        if (SceneManager.GetActiveScene().name != "Menu")
        {
            Shader.SetGlobalTexture("_CarCube", cubemap);
        }
    }
    public static void AssignSpec(RenderTexture cubemap)
    {
        Shader.SetGlobalTexture("_SpecCube", cubemap);
    }

    public static void AssignSpec(Cubemap cubemap)
    {
        Shader.SetGlobalTexture("_SpecCube", cubemap);
    }

    public static void AssignMetallic(Cubemap cubemap)
    {
        Shader.SetGlobalTexture("_MetallicCube", cubemap);
    }

    public static void AssignMatte(Cubemap cubemap)
    {
        Shader.SetGlobalTexture("_MatteCube", cubemap);
    }


    /// <summary>
    /// Releases the textures and restores this instance's inspector defaults to every global it
    /// managed.
    /// </summary>
    void OnDestroy()
    {
        DestroyImmediate(renderTexture);
        DestroyImmediate(gloss);
        Destroy(matte);
        Shader.SetGlobalTexture("_CarCube", m_DefaultCubemap);
        Shader.SetGlobalTexture("_MatteCube", m_DefaultMatte);
        Shader.SetGlobalTexture("_SpecCube", m_DefaultSpec);
        Shader.SetGlobalTexture("_MetallicCube", m_DefaultMetallic);
        Shader.SetGlobalTexture("_DefCube", m_DefaultCubemap);
    }
}
