/*
 * Draws a flat shadow mesh under a target by keeping a dynamic mesh on a child object and, every
 * LateUpdate, raycasting down from the target to place, tilt, fade or hide it. Start builds a
 * default quad from Verts, UVs and Tris unless a SetVerts overload has already built the mesh. The
 * SetVerts overloads resize the mesh from collider bounds, and one of them adds a quad per wheel.
 * LateUpdate writes the color array into the mesh, so that array's length has to match the vertex
 * count.
 */
using UnityEngine;

public class OcclusionShadow : MonoBehaviour {

	Mesh mesh;
	MeshFilter MF;

	public Transform target;
	public Material material;
	public LayerMask groundLayers;
	public MeshRenderer meshRenderer { get; private set; }
	
	Transform m_transform;
	public Transform child { get; private set; }

	/// <summary>
	/// Sized for the default four-vertex quad; the wheel overload of SetVerts resizes it to its own
	/// vertex count.
	/// </summary>
	private Color32[] color = new Color32[4];

	/// <summary>
	/// Builds a new array on each read, so a caller can change the result without touching other
	/// users; the quad is 2.2 wide and 4 deep on the local XZ plane.
	/// </summary>
	static public Vector3[] Verts {
		get {
			return new Vector3[] {
				new Vector3 (-1.1f, 0f, -2f),
				new Vector3 (-1.1f, 0f, 2f),
				new Vector3 (1.1f, 0f, 2f),
				new Vector3 (1.1f, 0f, -2f)
			};
		}
	}

	/// <summary>
	/// Two triangles over vertices 0 to 3; the wheel overload repeats this pattern with an offset
	/// of 4 for each extra quad.
	/// </summary>
	static public int [] Tris {
		get {
			return new int []{
				3, 0, 1, // F0
				2, 3, 1, // F1
			};
		}
	}
	static public Vector2 [] UVs {
		get {
			return new Vector2 []{
				new Vector2 (0, 0),
				new Vector2 (0, 1),
				new Vector2 (1, 1),
				new Vector2 (1, 0)
			};
		}
	}
	
	/// <summary>
	/// Null until a mesh has been built by Start or SetVerts.
	/// </summary>
	public Vector3[] GetVertices {
		get {
			if (mesh) {
				return mesh.vertices;
			}
			return null;
		}
	}
	
	public Color32 GetColor32 { get; private set; }
	public Color GetColor () { return GetColor32; }
	
	public void SetVerts (GameObject root){
		SetVerts (root.transform);
	}
	/// <summary>
	/// Collider bounds are world-axis-aligned, so the root is briefly unrotated to measure its own
	/// size, then its rotation is restored on every path. Only active colliders count.
	/// </summary>
	public void SetVerts (Transform root)
	{	
		Collider[] colliders = root.GetComponentsInChildren<Collider> (false);
		Quaternion rotation = root.rotation;
		root.rotation = Quaternion.identity;
		
		if (colliders.Length == 0) {
			root.rotation = rotation;
			return;
		}
		
		Bounds combinedBounds = colliders [0].bounds;
		
		for (int i = 0; i < colliders.Length; i++) {
			combinedBounds.Encapsulate (colliders [i].bounds);
		}
		
		root.rotation = rotation;

		SetVerts (combinedBounds);
	}

	public void SetVerts (Bounds b) {

		// The height is flattened and the centre is dropped, so the quad is always centred on the
		// child; for example, extents (1, 0.5, 2) become (1.05, 0, 1.6).
		b.extents = new Vector3(b.extents.x*1.05f, 0, b.extents.z *0.8f);

		Vector3[] newVerts = new Vector3[4];

		newVerts [0] = new Vector3 (-b.extents.x, 0f, -b.extents.z);
		newVerts [1] = new Vector3 (-b.extents.x, 0f, b.extents.z);			
		newVerts [2] = new Vector3 (b.extents.x, 0f, b.extents.z);			
		newVerts [3] = new Vector3 (b.extents.x, 0f, -b.extents.z);
		
		// The first call creates the child, filter, renderer and mesh; later calls only replace
		// the vertices.
		if (mesh == null) {
			child = new GameObject().transform;
			child.parent = transform;
			child.localPosition = Vector3.zero;
			child.localEulerAngles = Vector3.zero;
			child.gameObject.layer = gameObject.layer;

			MF = child.gameObject.AddComponent<MeshFilter> ();
			mesh = new Mesh ();
			mesh.MarkDynamic ();
			mesh.vertices = newVerts;
			mesh.uv = UVs;
			mesh.triangles = Tris;
			MF.sharedMesh = mesh;
			
			meshRenderer = child.gameObject.AddComponent<MeshRenderer> ();
			meshRenderer.sharedMaterial = material;
			m_transform = transform;
			gameObject.hideFlags = HideFlags.HideInHierarchy;
		}else{
			mesh.vertices = newVerts;
		}

		// Places the shadow at once; Start then skips creation because the mesh already exists.
		LateUpdate ();
	}
	
	public void SetVerts (Transform root, Transform[] wheels)
	{	
		// Inactive BoxColliders are included here, unlike the Collider overload.
		BoxCollider[] colliders = root.GetComponentsInChildren<BoxCollider> (true);
		Quaternion rotation = root.rotation;
		root.rotation = Quaternion.identity;
		
		if (colliders.Length == 0) {
			root.rotation = rotation;
			return;
		}
		
		
		Bounds combinedBounds = colliders [0].bounds;
		
		for (int i = 0; i < colliders.Length; i++) {
			combinedBounds.Encapsulate (colliders [i].bounds);
		}
		
		combinedBounds.extents = new Vector3(combinedBounds.extents.x*1.05f, 0, combinedBounds.extents.z *0.8f);

		// Four vertices and six indices per quad; with two wheels that gives 12 vertices and 18
		// indices.
		Vector3[] newVerts = new Vector3[4+4*wheels.Length];
		int[] newTris = new int[6+6*wheels.Length];
		
		Vector2[] newUV = new Vector2[newVerts.Length];

		newVerts [0] = new Vector3 (-combinedBounds.extents.x, 0f, -combinedBounds.extents.z);
		newVerts [1] = new Vector3 (-combinedBounds.extents.x, 0f, combinedBounds.extents.z);			
		newVerts [2] = new Vector3 (combinedBounds.extents.x, 0f, combinedBounds.extents.z);			
		newVerts [3] = new Vector3 (combinedBounds.extents.x, 0f, -combinedBounds.extents.z);

		if (!target) {
			Debug.LogError("No Target!");
			root.rotation = rotation;
			return;	
		}

		// Moving to the target first makes InverseTransformPoint return wheel corners relative to
		// the shadow's origin.
		transform.position = target.position;

		for (int i = 0; i < wheels.Length; i++) {
			MeshRenderer wmr = wheels[i].GetComponentInChildren<MeshRenderer>();
			if (!wmr){
				Debug.LogError("No mesh renderer found!");
				// A skipped wheel leaves its four vertices at zero, so its quad collapses to a
				// point.
				continue;
			}

			Bounds wheel_bounds = wmr.bounds;

			newVerts[4+i*4] = new Vector3(transform.InverseTransformPoint(wheel_bounds.min).x,0, transform.InverseTransformPoint(wheel_bounds.min).z);
			newVerts[5+i*4] = new Vector3(transform.InverseTransformPoint(wheel_bounds.min).x,0, transform.InverseTransformPoint(wheel_bounds.max).z);
			newVerts[6+i*4] = new Vector3(transform.InverseTransformPoint(wheel_bounds.max).x,0, transform.InverseTransformPoint(wheel_bounds.max).z);
			newVerts[7+i*4] = new Vector3(transform.InverseTransformPoint(wheel_bounds.max).x,0, transform.InverseTransformPoint(wheel_bounds.min).z);
		}

		color = new Color32[newVerts.Length];

		for (int i = 0; i < newTris.Length; i++) {
			// Example: for i = 7, Tris[1] is 0 and the offset is floor(7/6)*4 = 4, giving vertex
			// 4.
			newTris[i] = Tris[i%6]+Mathf.FloorToInt((float)i/6)*4;
		}
		
		for (int i = 0; i < newUV.Length; i++) {
			newUV[i] = UVs[i%4]; 
		}

		root.rotation = rotation;

				if (mesh == null) {
			child = new GameObject().transform;
			child.parent = transform;
			child.localPosition = Vector3.zero;
			child.localEulerAngles = Vector3.zero;
			child.gameObject.layer = gameObject.layer;
		
			MF = child.gameObject.AddComponent<MeshFilter> ();
			mesh = new Mesh ();
			mesh.MarkDynamic ();
			MF.sharedMesh = mesh;
		
			meshRenderer = child.gameObject.AddComponent<MeshRenderer> ();
			meshRenderer.sharedMaterial = material;
			m_transform = transform;
			gameObject.hideFlags = HideFlags.HideInHierarchy;
		}
		// Vertices are set before triangles because Unity rejects triangle indices beyond the
		// current vertex count.
		mesh.vertices = newVerts;
		mesh.triangles = newTris;
		Debug.Log(newTris.Length);
		mesh.uv = newUV;
	}
	
	void Start()
	{	
		if (mesh == null) {
			child = new GameObject().transform;
			child.parent = transform;
			child.localPosition = Vector3.zero;
			child.localEulerAngles = Vector3.zero;
			child.gameObject.layer = gameObject.layer;
			
			MF = child.gameObject.AddComponent<MeshFilter> ();
			mesh = new Mesh ();
			mesh.MarkDynamic ();
			mesh.vertices = Verts;
			mesh.uv = UVs;
			mesh.triangles = Tris;
			MF.sharedMesh = mesh;
			
			meshRenderer = child.gameObject.AddComponent<MeshRenderer> ();
			meshRenderer.sharedMaterial = material;
			m_transform = transform;
			gameObject.hideFlags = HideFlags.HideInHierarchy;
		}

		LateUpdate ();
	}
	
	/// <summary>
	/// A Mesh created in code is not freed along with the GameObject, so it is destroyed here.
	/// </summary>
	void OnDestroy()
	{
		if (mesh) {
			DestroyImmediate (mesh);
		}
	}
	
	void LateUpdate(){
	
		// A global switch that hides every shadow of this kind.
		if (BlobShadow.Enabled) {
			meshRenderer.enabled = false;
			return;
		}
	
		// If the target is gone, this shadow's own object is removed.
		if (!target) {
			Destroy(gameObject);
			return;
		}
		
		if (!target.gameObject.activeInHierarchy) {
			meshRenderer.enabled = false;
			return;
		}
		
		if (CameraManager.TransformCurrent == null) {
			return;
		}
		
		// The comparison is squared to skip a square root: beyond 40 units from the current
		// camera, the shadow is hidden.
		if (((target.position - CameraManager.TransformCurrent.position).sqrMagnitude > 40 * 40)) {
			meshRenderer.enabled = false;
			return;
		}
		
		RaycastHit hit;
		if (Physics.Raycast (target.position, Vector3.down, out hit, 1f, groundLayers.value)) {
			
			meshRenderer.enabled = true;
			// The ray reaches 1 unit. Alpha is 1 up to 0.75, 0.5 at 0.875 and 0 at 1.
			GetColor32 = new Color (1, 1, 1, Mathf.InverseLerp (1f, 0.75f, hit.distance));

			for (int i = 0; i < color.Length; i++) {
				color [i] = GetColor32;
			}

			mesh.colors32 = color;

			// Tilts the parent to the ground normal. The child then turns to the target's yaw.
			m_transform.position = hit.point;
			m_transform.up = hit.normal;
			
			Vector3 childRot = child.localEulerAngles;
			childRot.y = target.eulerAngles.y;
			child.localEulerAngles = childRot;
			
		} else {
			meshRenderer.enabled = false;
		}
	}
	
}
