using UnityEngine;

/// <summary>
/// Renders the realtime reflection cube (Ultra quality) from the current camera's position, a few
/// faces per frame so the whole cube is refreshed every 6 / FacesPerFrame frames. The camera here
/// stays disabled and only renders through RenderToCubemap.
/// </summary>
[RequireComponent(typeof(Camera))]
public class RealtimeReflection : MonoBehaviour
{
    /// <summary>
    /// The cube registered as _CarCube by SetMaterialReflection.GenerateNewCubeMap.
    /// </summary>
    public static RenderTexture CubeMap;
    public static int FacesPerFrame;
    public static bool Enabled;

    Camera cam;
    int face;

    void Start()
    {
        cam = GetComponent<Camera>();
        cam.enabled = false;
    }

    void LateUpdate()
    {
        if (!Enabled || !CubeMap || FacesPerFrame <= 0 || !CameraManager.TransformCurrent)
            return;
        cam.transform.position = CameraManager.TransformCurrent.position;
        // Bit n of the mask selects cube face n; the faces wrap around from 5 back to 0.
        int mask = 0;
        for (int i = 0; i < Mathf.Min(FacesPerFrame, 6); i++)
        {
            mask |= 1 << face;
            face = (face + 1) % 6;
        }
        cam.RenderToCubemap(CubeMap, mask);
    }
}
