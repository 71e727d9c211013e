/*
 * Draws a flat light-cone wedge under a light, tinted by the light's color and intensity, with the
 * same static-list and per-camera fade scheme as the glow quads. The shared mesh is a two-triangle
 * fan from an apex at the origin to three points 8 units away. It is colored opaque white at the
 * apex and clear at the rim, so it fades outward, and only the apex color is rewritten per frame.
 * light must be assigned, since it is never looked up.
 */
using UnityEngine;
using System.Collections.Generic;

public class FadingHaloCone : MonoBehaviour {
	
	public static List<FadingHaloCone> Halos = new List<FadingHaloCone>();

    public Material material;
    public static Mesh mesh = null;
    Transform m_transform;

    public Light light;
    MeshRenderer mr;
    MeshFilter mf;
    Mesh m;

    /// <summary>
    /// The rim points lie on an 8-unit circle at 240°, 270° and 300°, a 60° wedge opening toward
    /// −y.
    /// </summary>
    public static Vector3[] verts {
        get {
            return new Vector3[] {
                                    new Vector3(0, 0, 0),
                                    new Vector3(-4, -6.9282f, 0),
                                    new Vector3(0, -8, 0),
                                    new Vector3(4, -6.9282f, 0)
                                };
        }
    }

    public static int[] tris {
        get {
            return new int[] {
                                 0, 1, 2,
                                 0, 2, 3
                             };
        }
    }

    /// <summary>
    /// All UVs sit at the texture center, so the whole wedge samples one point of the material and
    /// the vertex colors give it its shape.
    /// </summary>
    public static Vector2[] uvs {
        get {
            return new Vector2[] {
                                     new Vector2(0.5f, 0.5f),     // 0
                                     new Vector2(0.5f, 0.5f),     // 1
                                     new Vector2(0.5f, 0.5f),   // 2
                                     new Vector2(0.5f, 0.5f)      // 3
                                 };

        }
    }

    public static Color[] colors {
        get {
            return new Color[] {
                                    new Color(1f, 1, 1, 1),
                                    Color.clear,
                                    Color.clear,
                                    Color.clear
                                };
        }
    }

    Color color;
    Color32 c;

    void Start() {
		Halos.Add(this);
	    m_transform = transform;
		if (mesh == null) {
	        mesh = new Mesh();
	        mesh.vertices = verts;
	        mesh.triangles = tris;
			mesh.colors = colors;
	        mesh.uv = uvs;
	        mesh.RecalculateBounds();
	        mesh.MarkDynamic();
	        mesh.name = "Halo Cone";
		}

        // Moves the halo up one level to its grandparent; a halo with no parent throws here.
        m_transform.parent = m_transform.parent.parent;

        mf = gameObject.AddComponent<MeshFilter>();
        mf.mesh = mesh;
        // As in FadingHalo, this gives a per-object mesh instance whose colors can be changed
        // without touching the shared mesh.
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
		mr.enabled = (CameraManager.TransformCurrent.position - m_transform.position).sqrMagnitude <= (160*160);
		color = (Color32)(light.color * light.intensity);
	}

    void OnWillRenderObject() {
		Vector3 camPos = Camera.current.transform.position;
		// Distance is taken before camPos is flattened, so the fade uses the true 3D distance
		// while LookAt only turns about the vertical axis.
		float sqrDistance = (camPos - m_transform.position).sqrMagnitude;
		camPos.y = m_transform.position.y;
		m_transform.LookAt(camPos);
        float visibility = 1;
        // Unlike FadingHalo, the near fade always applies, so visibility stays clamped to zero
        // below about 5.8 units.
        if (sqrDistance < 100) {
            visibility = Mathf.Lerp(-0.5f, 1, sqrDistance / 100);
        }
        else if (sqrDistance > (130 * 130)) {
			// 130² + 5600 = 150², so the wedge fades out between 130 and 150 units, inside the
			// 160-unit renderer range.
			visibility = Mathf.Lerp(1, 0, (sqrDistance - (130 * 130)) / 5600);
        }

        if (!light.enabled) {
            visibility = 0;
        }

        visibility = Mathf.Clamp01(visibility);
        c = color * visibility;

        // Reading colors32 returns the instance's current colors, so vertices 1–3 keep the clear
        // rim from the shared mesh.
        Color32[] cs = m.colors32;
        cs[0] = c;
        m.colors32 = cs;
	}
}
