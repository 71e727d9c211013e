/*
 * Draws a camera-facing halo quad whose vertex colors carry its brightness: red holds minAlpha and
 * alpha holds visibility, both scaled by a distance fade. Start inserts a new parent that keeps
 * the halo's placed facing. update turns the halo toward the camera and compares the view with
 * that facing to dim or hide the halo from behind. Enabled instances sit in a static list that
 * UpdateAll refreshes, and update does nothing until Start has found the mesh transform.
 */
using UnityEngine;
using System.Collections.Generic;

public class CustomHalo : MonoBehaviour {
	
	public const float BloomMultiplier = 0.8f;
	
	/// <summary>
	/// Holds the enabled instances that UpdateAll walks; OnEnable adds to it, while OnDisable and
	/// OnDestroy remove from it.
	/// </summary>
	private static List<CustomHalo> All = new List<CustomHalo>();
	
    private Transform m_transform;
    private Transform mesh_Transform;
    private Transform parent;
    private  MeshRenderer meshRenderer;
    private Mesh mesh;
    private Color[] Colors;
    private Color MeshColor;

    public float minAlpha;
    public float TurnCutoff = 0.2f;
    public bool UseNightBlend = true;
    public bool useNightMultiplier;
    public bool distanceFade = true;
    public float maxDistance = 150;
    private float m_maxDistance;
    private float fadeStart;
    public static bool useMultiplier = false;

    // Use this for initialization
    void Start () {
        meshRenderer = GetComponentInChildren<MeshRenderer>();
        mesh_Transform = meshRenderer.transform;

        mesh = meshRenderer.GetComponent<MeshFilter>().mesh;
        mesh.MarkDynamic();

        m_transform = transform;
        // The new parent keeps the original position and rotation, so parent.forward stays the
        // direction the halo was placed facing while m_transform is turned toward the camera.
        parent = new GameObject().transform;
        parent.parent = m_transform.parent;
        parent.position = m_transform.position;
        parent.localEulerAngles = m_transform.localEulerAngles;
        m_transform.parent = parent;

        // update points m_transform's local z at the camera, so this shifts the mesh 0.25 local
        // units toward the viewer.
        mesh_Transform.localPosition = new Vector3(0f, 0f, 0.25f);

        Colors = new Color[mesh.vertices.Length];
        MeshColor = new Color(minAlpha, 1, 1, 1);
        for (int i = 0; i < Colors.Length; i++) {
            Colors[i] = MeshColor;
        }
        mesh.colors = Colors;

        update();
        m_maxDistance = maxDistance * maxDistance;
        // Fade begins at 81% of maxDistance, e.g. 150 gives 121.5; squared like m_maxDistance.
        fadeStart = m_maxDistance * 0.81f * 0.81f;
	}


    void OnDisable() {
        All.Remove(this);
        if (meshRenderer) {
            meshRenderer.enabled = false;
        }
    }

    void OnEnable() {
        All.Add(this);
        // On the first enable, OnEnable runs before Start, while mesh_Transform is still null, so
        // only later re-enables refresh here.
        if (mesh_Transform) {
            update();
        }
    }

    public static void UpdateAll() {
        for (int i = 0; i < All.Count; i++) {
            All[i].update();
        }
    }

    // Clean up
    void OnDestroy() {
        All.Remove(this);
        Object.DestroyImmediate(mesh);
    }

    protected void update() {
        if (!mesh_Transform) {
            return;
        }

		float alphaMultiplier = 1;
		if (distanceFade) {
	        float sqrDistance = (m_transform.position - CameraManager.TransformCurrent.position).sqrMagnitude;
	        // Both thresholds are squared distances, so they scale by lodBias squared. With
	        // maxDistance 150 and lodBias 1, at 140 units 19600 − 14762.25 = 4837.75 of a 7737.75
	        // span gives alphaMultiplier 0.375, and at 150 units the renderer is hidden.
	        sqrDistance -= fadeStart * QualitySettings.lodBias * QualitySettings.lodBias;
	        if (sqrDistance > 0) {
	            float maxD = QualitySettings.lodBias * QualitySettings.lodBias * (m_maxDistance - fadeStart);
	            if (sqrDistance >= maxD) {
	                meshRenderer.enabled = false;
	                return;
	            }
	            else {
	                meshRenderer.enabled = true;
	                alphaMultiplier = Mathf.Lerp(1, 0, sqrDistance/maxD);
	            }
	        }
		}
        
        // The mesh is aligned with the camera's view plane, while m_transform points at the
        // camera's position.
        Vector3 forward = -CameraManager.TransformCurrent.forward;
        m_transform.LookAt(CameraManager.TransformCurrent, CameraManager.TransformCurrent.up);
        mesh_Transform.rotation = Quaternion.LookRotation(forward, CameraManager.TransformCurrent.up);
              
        // A cutoff outside (−1, 1) turns the facing test off and keeps the halo visible from every
        // side.
        if (TurnCutoff >= 1f || TurnCutoff <= -1f) {
            meshRenderer.enabled = true;
            MeshColor.a = alphaMultiplier;
        }
        else {
            float dot = Vector3.Dot(forward, parent.forward);
            meshRenderer.enabled = dot > TurnCutoff;
            // Alpha ramps over the first third of the range above the cutoff: with TurnCutoff 0.2
            // and dot 0.4, (0.2 / 0.8) × 3 = 0.75, and alpha is full from a dot of about 0.47.
            float amount = (dot - TurnCutoff) / (1 - TurnCutoff);
            amount *= 3;
            amount = Mathf.Clamp01(amount);
            MeshColor.a = amount * alphaMultiplier;
        }

        MeshColor.r = minAlpha * alphaMultiplier;

        for (int i = 0; i < Colors.Length; i++) {
            Colors[i] = MeshColor;
        }
        mesh.colors = Colors;
    }
}
