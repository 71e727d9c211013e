/*
 * Gives a light a camera-facing glow quad tinted by the light's color times its intensity. The
 * first instance builds one static quad mesh, and each instance then takes its own copy through
 * MeshFilter.mesh so it can write its own vertex colors. The static UpdateHalos sets each started
 * halo's range check and cached color. OnWillRenderObject turns the quad toward whichever camera
 * is drawing and fades it by distance.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Light))]
public class FadingHalo : MonoBehaviour {
	
	public static List<FadingHalo> Halos = new List<FadingHalo>();

    public Material material;
    public static Mesh mesh = null;
    Transform m_transform;
    
    Light light;
    MeshRenderer mr;
    MeshFilter mf;
    Mesh m;

    /// <summary>
    /// Corners of a 6×6 quad set 0.5 units along local z; the getter builds a new array on every
    /// read.
    /// </summary>
    public static Vector3[] verts {
        get {
            return new Vector3[] {
                                    new Vector3(-3, -3, 0.5f),
                                    new Vector3(-3, 3, 0.5f),
                                    new Vector3(3, 3, 0.5f),
                                    new Vector3(3, -3, 0.5f)
                                };
        }
    }

    /// <summary>
    /// Wound so the front faces +z, the side that LookAt turns toward the camera.
    /// </summary>
    public static int[] tris {
        get {
            return new int[] {
                                 2, 1, 0,
                                 2, 0, 3
                             };
        }
    }

    public static Vector2[] uvs {
        get {
            return new Vector2[] {
                                     new Vector2(0, 0),     // 0
                                     new Vector2(0, 1),     // 1
                                     new Vector2(1, 1),     // 2
                                     new Vector2(1, 0)      // 3
                                 };

        }
    }

    Color color;
    Color32 c;

    public bool fadeNear = false;

    void Start() {
        gameObject.isStatic = false;
        Halos.Add(this);
        m_transform = transform;

        if (mesh == null) {
            mesh = new Mesh();
            mesh.vertices = verts;
            mesh.triangles = tris;
            mesh.uv = uvs;
            mesh.RecalculateBounds();
            mesh.MarkDynamic();
            mesh.name = "Halo";
        }

        light = GetComponent<Light>();

        mf = gameObject.AddComponent<MeshFilter>();
        mf.mesh = mesh;
        // Reading mf.mesh gives this object its own instance, which OnDestroy destroys; the static
        // mesh is destroyed on quit.
        m = mf.mesh;
        mr = gameObject.AddComponent<MeshRenderer>();
        mr.sharedMaterial = material;
    }

    void OnDestroy() {
        Halos.Remove(this);
        Object.DestroyImmediate(m);
    }

    void OnApplicationQuit() {
        if (mesh) {
            DestroyImmediate(mesh);
        }
    }

    public static void UpdateHalos() {
        for (int i = 0; i < Halos.Count; i++) {
            Halos[i].UpdateHalo();
        }
    }

    protected void UpdateHalo() {
        // Beyond 250 units the renderer is off, which is the same distance at which the far fade
        // below reaches zero.
        mr.enabled = (CameraManager.TransformCurrent.position - m_transform.position).sqrMagnitude <= 250 * 250;
        // The Color32 cast clamps each channel to 0–255, so intensities above 1 saturate.
        color = (Color32)(light.color * light.intensity);
    }

    void OnWillRenderObject() {
        Vector3 camPos = Camera.current.transform.position;
        m_transform.LookAt(camPos);
        float sqrDistance = (camPos - m_transform.position).sqrMagnitude;
        float visibility = 1;
        // With fadeNear, the Lerp from −0.5 stays below zero until a squared distance of 33.3
        // (about 5.8 units), so the clamp hides the glow that close; it reaches full strength at
        // 10 units.
        if (sqrDistance < 100 && fadeNear) {
            visibility = Mathf.Lerp(-0.5f, 1, sqrDistance / 100);
        }
        else if (sqrDistance > (200 * 200)) {
            // Fades between 200 and 250 units: at 225 units, (50625 − 40000) / 22500 ≈ 0.47 gives
            // a visibility of about 0.53.
            visibility = Mathf.Lerp(1, 0, (sqrDistance - (200 * 200)) / (150 * 150));
        }

        if (!light.enabled) {
            visibility = 0;
        }
        visibility = Mathf.Clamp01(visibility);
        c = color * visibility;

        Color32[] cs = new Color32[] { c, c, c ,c };
        m.colors32 = cs;
    }
}
