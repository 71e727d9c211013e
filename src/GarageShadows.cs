/*
 * Renders shadows from this object's camera with a replacement shader into a square render
 * texture, which becomes the material's _MainTex. The static Enabled and HD flags must be set
 * before Start: HD picks 1024 over 512 pixels. When shadows are off, or this object is destroyed,
 * the material falls back to BlobShadowTexture.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class GarageShadows : MonoBehaviour {
    public static bool Enabled = true;
    public static bool HD = true;
    
    private int resolution;
    
    public static GarageShadows instance;
    public Material mat;
    private Camera camera;
    
    private RenderTexture tex;
    
    public Texture BlobShadowTexture;

    void Start() {
        if (HD) resolution = 1024;
        else resolution = 512;
        camera = GetComponent<Camera>();
        // The camera stays disabled so that it draws only through the explicit Render call in
        // LateUpdate.
        camera.enabled = false;
        if (!Enabled) {
            mat.SetTexture("_MainTex", BlobShadowTexture);
            return;
        }
        // With an empty tag, every object is drawn with the shadow caster shader.
        camera.SetReplacementShader(Shader.Find("Hidden/ShadowCaster"), string.Empty);
        instance = this;
        SetTexture();
    }

    void OnDestroy() {
        instance = null;
        if (tex) DestroyImmediate(tex);
        mat.SetTexture("_MainTex", BlobShadowTexture);
    }

    void LateUpdate() {
        if (!Enabled) return;
        camera.Render();
    }

    /// <summary>
    /// This uses the resolution chosen in Start, so changing HD later takes effect only on a new
    /// Start. The old texture is destroyed before it is replaced.
    /// </summary>
    public void SetTexture() {
        if (tex) DestroyImmediate(tex);
        tex = new RenderTexture(resolution, resolution, 0);
        camera.targetTexture = tex;
        mat.SetTexture("_MainTex", tex);
    }
}
