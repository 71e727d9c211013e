/*
 * Map markers placed at MapHeight, which the map cameras rotate to their own yaw and switch
 * between a close mesh and a far mesh. Request spawns a marker from a GraphicsManager prefab.
 * Start then lifts it to the map plane and registers it in Icons, which AlignAll walks.
 */
using UnityEngine;
using System.Collections.Generic;

public class MiniMapIcons : MonoBehaviour {

    public Vector3 position;
    public static List<MiniMapIcons> Icons = new List<MiniMapIcons>();
    public static List<MiniMapIcons> RaceIcons = new List<MiniMapIcons>();
    private Transform m_transform;
    private MeshFilter mr;
    public Mesh CloseMesh;
    private Mesh farMesh;
    
    public Material DisabledMaterial;
    protected Material NormalMat;
	protected MeshRenderer m;

    public int tier;

    public static MiniMapIcons Request(int type, Vector3 position) {
        GameObject g;

        // Types 0 and 1 pick the Garage and Repair prefabs; any other type gives Race.
        switch (type) {
            case 0:
                g = Object.Instantiate(GraphicsManager.instance.Garage);
                break;
            case 1:
                g = Object.Instantiate(GraphicsManager.instance.Repair);
                break;
			default:
                g = Object.Instantiate(GraphicsManager.instance.Race);
                break;
        }

        MiniMapIcons r = g.GetComponent<MiniMapIcons>();
        // Start runs later, so the stored position is applied there with its y replaced by
        // MapHeight.
        r.position = position;
        return r;
    }

    public static MiniMapIcons Request(int type, Vector3 position, int tier) {
        MiniMapIcons r = Request(type, position);
        r.tier = tier;
        return r;
    }

    void Start() {
        gameObject.hideFlags = HideFlags.HideInHierarchy;
        m_transform = transform;
        m_transform.position = new Vector3(position.x, MiniMap.MapHeight, position.z);
        mr = GetComponent<MeshFilter>();
        // The prefab's own mesh serves as the far mesh.
        farMesh = mr.sharedMesh;

        Icons.Add(this);
    }
    
    protected void Align(Transform t) {
        Align(t.eulerAngles);
    }

    protected void Align(Transform t, bool close) {
        Align(t.eulerAngles, close);
    }

    protected void Align(Vector3 eulerAngles, bool close) {
        Align(eulerAngles);
        // Close views show CloseMesh; other views show the mesh captured in Start.
        mr.sharedMesh = close ? CloseMesh : farMesh;
    }
    
    protected void Align(Vector3 eulerAngles) {
        // Only yaw is copied, which keeps the icon lying flat.
        m_transform.eulerAngles = new Vector3(0, eulerAngles.y, 0);
    }

    void OnDestroy() {
        Icons.Remove(this);
        RaceIcons.Remove(this);
    }

    public static void AlignAll(Transform t) {
        for (int i = 0, l = Icons.Count; i < l; i++) {
            Icons[i].Align(t);
        }
    }

    public static void AlignAll(Transform t, bool close) {
        for (int i = 0, l = Icons.Count; i < l; i++) {
            Icons[i].Align(t, close);
        }
    }
}
