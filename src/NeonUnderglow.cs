/*
 * Draws a coloured glow under a car as a mesh of four quads laid around the car's footprint.
 * SetShadow must run first: it stores the car and the colour and builds the mesh, either from
 * given bounds or from all the car's colliders. Each LateUpdate then copies the position,
 * rotation, visibility and tint of the car's OcclusionShadow. When no shadow exists or
 * BlobShadow.Enabled is set, it raycasts down and places and fades the strip itself. The object
 * destroys itself once its car is gone.
 */
using UnityEngine;

public class NeonUnderglow : MonoBehaviour {
	OcclusionShadow Shadow;
	Transform m_transform;
	CarPhysics CP;
	Color color;

	/// <summary>
	/// Two triangles per quad, each quad using four consecutive vertices; every read builds a new
	/// array.
	/// </summary>
	public static int[] Tris
	{
		get
		{
 			return new int[] {3,0,1,2,3,1,7,4,5,6,7,5,11,8,9,10,11,9,15,12,13,14,15,13};
		}
	}

	public static Vector2[] UVs
	{
		get
		{
			return new Vector2[] {
				new Vector2(0f,0f),
				new Vector2(0f,1f),
				new Vector2(1f,1f),
				new Vector2(1f,0f),
				new Vector2(0f,0f),
				new Vector2(0f,1f),
				new Vector2(1f,1f),
				new Vector2(1f,0f),
				new Vector2(0f,0f),
				new Vector2(0f,1f),
				new Vector2(1f,1f),
				new Vector2(1f,0f),
				new Vector2(0f,0f),
				new Vector2(0f,1f),
				new Vector2(1f,1f),
				new Vector2(1f,0f)
			};
		}
	}

	/// <summary>
	/// One colour per mesh vertex, refilled and reassigned to the mesh on every update that shows
	/// the glow.
	/// </summary>
	Color32[] Colors = new Color32[16];
	/// <summary>
	/// Bit mask with only bit 9 set, so the manual raycast hits layer 9 alone.
	/// </summary>
	int groundLayers = 512;
	Mesh m;
	MeshRenderer mr;
	Transform child;
	public void SetShadow(CarPhysics carPhysics, Color c)
	{
		m_transform = transform;
		color = c;
		CP = carPhysics;
		mr = GetComponentInChildren<MeshRenderer>();
		child = mr.transform;

		Collider[] Cols = CP.GetComponentsInChildren<Collider>(true);
		Quaternion OriginalRotation = CP.transform.rotation;
		// Zeroing the rotation aligns the world-space collider bounds with the car's own axes, so
		// the extents give its width and length; the rotation is restored on both exits.
		CP.transform.rotation = Quaternion.identity;

		if (Cols.Length == 0)
		{
			CP.transform.rotation = OriginalRotation;
			return;
		}

		// Starting from the first collider's bounds keeps the world origin out of the box; the
		// loop then adds that same collider again, which changes nothing.
		Bounds BigBounds = Cols[0].bounds;
		for (int i = 0; i < Cols.Length; i++)
		{
			BigBounds.Encapsulate(Cols[i].bounds);
		}
		SetMesh(BigBounds);

		CP.transform.rotation = OriginalRotation;
	}

	void SetMesh(Bounds b)
	{
		// Quads 0-3 lie on the front edge, 4-7 on the rear, 8-11 on the right and 12-15 on the
		// left, each running from 0.5 inside to 0.1 outside the extents; front and rear span 90%
		// of the width and the sides cover the middle half of the length.
		Vector3[] vs = new Vector3[16];
		vs[0] = new Vector3(-b.extents.x*9f/10f,0f,b.extents.z -0.5f);
		vs[1] = new Vector3(-b.extents.x*9f/10f,0f,b.extents.z+0.1f);
		vs[2] = new Vector3(b.extents.x*9f/10f,0f,b.extents.z+0.1f);
		vs[3] = new Vector3(b.extents.x*9f/10f,0f,b.extents.z -0.5f);

		vs[4] = new Vector3(-b.extents.x*9f/10f,0f,-b.extents.z -0.1f);
		vs[5] = new Vector3(-b.extents.x*9f/10f,0f,-b.extents.z+0.5f);
		vs[6] = new Vector3(b.extents.x*9f/10f,0f,-b.extents.z+0.5f);
		vs[7] = new Vector3(b.extents.x*9f/10f,0f,-b.extents.z-0.1f);

		vs[8] = new Vector3(b.extents.x-0.5f,0f,-b.extents.z*0.5f);
		vs[9] = new Vector3(b.extents.x-0.5f,0f,b.extents.z*0.5f);
		vs[10] = new Vector3(b.extents.x+0.1f,0f,b.extents.z*0.5f);
		vs[11] = new Vector3(b.extents.x+0.1f,0f,-b.extents.z*0.5f);

		vs[12] = new Vector3(-b.extents.x-0.1f,0f,-b.extents.z*0.5f);
		vs[13] = new Vector3(-b.extents.x-0.1f,0f,b.extents.z*0.5f);
		vs[14] = new Vector3(-b.extents.x+0.5f,0f,b.extents.z*0.5f);
		vs[15] = new Vector3(-b.extents.x+0.5f,0f,-b.extents.z*0.5f);

		m = new Mesh();
		// Marked dynamic because its vertex colours are rewritten on every update that shows the
		// glow.
		m.MarkDynamic();
		m.vertices = vs;
		m.uv = UVs;
		m.triangles = Tris;
		mr.GetComponent<MeshFilter>().mesh = m;
	}

	public void SetShadow(CarPhysics carPhysics, Color c, Bounds b)
	{
		m_transform = transform;
		color = c;
		CP = carPhysics;
		mr = GetComponentInChildren<MeshRenderer>();
		child = mr.transform;
		SetMesh(b);
	}

	// Update is called once per frame
	void LateUpdate () {

		if (!CP)
		{
			Destroy(gameObject);
			return;
		}

		// The shadow is looked up only while unset, and until the car has one the strip is placed
		// manually.
		if (!Shadow)
		{
			if (CP.occlusionShadow)
			{
				Shadow = CP.occlusionShadow.GetComponent<OcclusionShadow>();
			}
			else
			{
				UpdateManually();
				return;
			}
		}

		if (BlobShadow.Enabled)
		{
			UpdateManually();
			return;
		}

		m_transform.position = Shadow.transform.position;

		child.rotation = Shadow.child.rotation;
		mr.enabled = Shadow.meshRenderer.enabled;

		for (int i = 0; i < Colors.Length; i++)
		{
			// The glow colour is scaled by the shadow's colour, so it fades along with the shadow.
			Colors[i] = Shadow.GetColor() * color;
		}

		m.colors32 = Colors;
	}

	void UpdateManually()
	{
		// Hidden beyond 40 units from the current camera, since 1600 is 40 squared.
		if ((CP.BodyCenter.position - CameraManager.TransformCurrent.position).sqrMagnitude > 1600)
		{
			mr.enabled = false;
			return;
		}

		RaycastHit hit;
		if (Physics.Raycast(CP.BodyCenter.position, Vector3.down, out hit, 1f, groundLayers))
		{
			mr.enabled = true;
			// Alpha is 1 up to 0.75 units above ground and 0 at 1 unit; a hit at 0.875 gives 0.5.
			Color c = new Color(1f, 1f, 1f, Mathf.InverseLerp(1f, 0.75f, hit.distance));
			for (int i = 0; i < Colors.Length; i++)
			{
				Colors[i] = c * color;
			}
			m.colors32 = Colors;
			m_transform.position = hit.point;
			m_transform.up = hit.normal;

			// Only the child's yaw follows the car, because the parent's up axis is set to the
			// ground normal.
			Vector3 e = child.localEulerAngles;
			e.y = CP.BodyCenter.eulerAngles.y;
			child.localEulerAngles = e;
		}
		else
		{
			mr.enabled = false;
		}
	}
}
