/*
 * Batches a halo quad for every registered HaloHelper into one dynamic mesh on a single persistent
 * object. The first HaloManager to start becomes the instance, and the mesh is rebuilt from
 * LateUpdate every UpdateRate frames. Add and Remove set completeUpdate, so the next rebuild
 * regenerates triangles and UVs for the new count; otherwise only positions and colors are
 * rewritten.
 */
using UnityEngine;
using System.Collections.Generic;

public class HaloManager : MonoBehaviour {
	
	private static List<HaloHelper> Halos = new List<HaloHelper>();
    /// <summary>
    /// Starts true so the first rebuild lays out the full mesh.
    /// </summary>
    private static bool completeUpdate = true;

    public static void Add(HaloHelper halo) {
        Halos.Add(halo);
        completeUpdate = true;
    }

    public static void Remove(HaloHelper halo) {
        Halos.Remove(halo);
        completeUpdate = true;
    }
    
	/// <summary>
	/// Must be at least 1, because the counter is taken modulo this value and zero throws. With 6,
	/// the mesh is updated on every sixth LateUpdate.
	/// </summary>
	public int UpdateRate = 6;
	private int update = 0;
	
	public Material material;
	/// <summary>
	/// Scratch transform used to turn each quad toward the camera.
	/// </summary>
	private Transform helper;
	
	private Mesh mesh;
	private MeshRenderer mr;
	private MeshFilter mf;
	public static HaloManager instance;
	
	public static Vector3[] HaloVerts {
		get {
			return new Vector3[] {
									new Vector3(-3f, -3f, 0.5f),
									new Vector3(-3f, 3f, 0.5f),
									new Vector3(3f, 3f, 0.5f),
									new Vector3(3f, -3f, 0.5f)
								 };
		}
	}
	
	public static int[] HaloTris {
		get {
			return new int[] {
								2, 1, 0,
								2, 0, 3
							   };
		}
	}
	
	public static Vector2[] HaloUVs {
		get {
			return new Vector2[] {
									new Vector2(0, 0),     // 0
									new Vector2(0, 1),     // 1
									new Vector2(1, 1),     // 2
									new Vector2(1, 0)      // 3
								 };

		}	
	}
	
	// Use this for initialization
	void Start () {
		if (instance != null) {
			// A later HaloManager removes only its own component and leaves its GameObject in
			// place.
			Destroy(this);
			return;
		}
		instance = this;
        
		helper = new GameObject().transform;
        helper.hideFlags = HideFlags.HideInHierarchy;
        // Both objects survive scene loads, so halos registered in later scenes share the same
        // batch mesh.
        DontDestroyOnLoad(helper);
        DontDestroyOnLoad(gameObject);
		
        mf              = gameObject.AddComponent<MeshFilter>();
        mesh            = new Mesh();
        mesh.MarkDynamic();
        mf.sharedMesh  = mesh;
        mesh.name       = "Halos";
		
		mr			    = gameObject.AddComponent<MeshRenderer>();
		mr.sharedMaterial	= material;
	}
	
	void OnDestroy() {
		if (helper) {
			Destroy(helper);
		}

        if (mesh) {
            DestroyImmediate(mesh);
        }
	}

	void LateUpdate() {
		update++;
		update %= UpdateRate;
		if (update == 0) {
			UpdateMesh();
		}
	}
	
	void UpdateMesh () {
        if (Halos.Count == 0) {
            // With no halos the mesh is emptied; Remove has already set completeUpdate, so the
            // next halo added gets a full rebuild.
            mesh.Clear(false);
            return;
        }

        if (completeUpdate) {
            completeUpdate = false;
            mesh.Clear(false);
            Vector3[] verts = new Vector3[Halos.Count * 4];
            int[] tris = new int[Halos.Count * 6];
            Color[] colors = new Color[verts.Length];
            Vector2[] uvs = new Vector2[verts.Length];
            Vector3 camPos = CameraManager.TransformCurrent.position;
            for (int i = 0; i < Halos.Count; i++) {

                // Each quad is built by placing the helper at the halo, turning it to the camera
                // and converting the corners to world points. These are stored unchanged in this
                // object's mesh, so they line up only while this object stays at the origin,
                // unrotated and unscaled.
                helper.position = Halos[i].m_transform.position;
                helper.LookAt(camPos);

                for (int j = 0; j < 4; j++) {
                    verts[i * 4 + j] = helper.TransformPoint(HaloVerts[j]);
                }

                Color color = Halos[i].light.intensity * Halos[i].light.color;
                for (int j = 0; j < 4; j++) {
                    colors[i * 4 + j] = color;
                }
                for (int j = 0; j < 4; j++) {
                    uvs[i * 4 + j] = HaloUVs[j];
                }
                for (int j = 0; j < 6; j++) {
                    // Indices are offset by four per halo: halo 2 uses vertices 8–11, and its
                    // entries 12–17 become 10, 9, 8, 10, 8, 11.
                    tris[i * 6 + j] = HaloTris[j] + (i * 4);
                }
            }

            mesh.vertices = verts;
            mesh.triangles = tris;
            mesh.colors = colors;
            mesh.uv = uvs;
        }
        else {

            // Keeps the existing triangles and UVs, which is valid only because the halo count has
            // not changed since the last full rebuild.
            Vector3[] verts = new Vector3[Halos.Count * 4];
            Color[] colors = new Color[verts.Length];
            Vector3 camPos = CameraManager.TransformCurrent.position;
            for (int i = 0; i < Halos.Count; i++) {

                helper.position = Halos[i].m_transform.position;
                helper.LookAt(camPos);

                for (int j = 0; j < 4; j++) {
                    verts[i * 4 + j] = helper.TransformPoint(HaloVerts[j]);
                }

                Color color = Halos[i].light.intensity * Halos[i].light.color;
                for (int j = 0; j < 4; j++) {
                    colors[i * 4 + j] = color;
                }
            }

            mesh.vertices = verts;
            mesh.colors = colors;
        }
	}
}
