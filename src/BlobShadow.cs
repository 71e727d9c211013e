/*
 * Projects a flat blob shadow under a target transform. Each enabled instance adds itself to the
 * static Shadows list, and ShadowUpdate is called from outside for each entry. It casts a ray from
 * the target along the shared Sun direction to place, tilt and show or hide the child shadow mesh.
 * SetTarget must run before the first ShadowUpdate. When scaleShadow is set, SetTarget sizes the
 * shadow from the car's colliders, and the shadow then shrinks toward half its width and a quarter
 * of its length as the target tilts away from the surface below.
 */
using System.Collections.Generic;
using UnityEngine;

public class BlobShadow : MonoBehaviour
{
	public static bool Enabled = true;

	public static List<BlobShadow> Shadows = new List<BlobShadow>();

	public LayerMask layerMask;

	public const float offset = 0.01f;

	[HideInInspector]
	public Transform Target;

	private GameObject targetObject;

	private float m_maxXSize;

	private float m_minXSize;

	private float m_maxZSize;

	private float m_minZSize;

	private Transform m_transform;

	private Transform child;

	private GameObject childObject;

	public bool scaleShadow = true;

	public static Vector3 Sun = Vector3.zero;

	public bool distanceHide;

	/// <summary>
	/// Compared against a squared distance, so the base cutoff is 80 units, scaled by
	/// QualitySettings.lodBias (a bias of 2 gives 160).
	/// </summary>
	public const float hideDistance = 6400f;

	public static bool isInTunnel = false;

	private bool initialized;

	private Vector3 lastPosition = new Vector3(1f, 1f, 99999f);

	private bool hitLastFrame;

	public float maxXSize
	{
		get
		{
			return m_maxXSize;
		}
		set
		{
			m_maxXSize = value;
			// Setting the maximum also fixes the minimum: a width of 5 shrinks no further than 2.5
			// at full roll.
			m_minXSize = value / 2f;
		}
	}

	public float maxZSize
	{
		get
		{
			return m_maxZSize;
		}
		set
		{
			m_maxZSize = value;
			// Length shrinks to a quarter at full pitch, e.g. 6 down to 1.5.
			m_minZSize = value / 4f;
		}
	}

	private void OnEnable()
	{
		if (!initialized)
		{
			base.gameObject.hideFlags = HideFlags.HideInHierarchy;
			// The sun direction is static, so it is looked up once for all shadows, from the
			// forward axis of the object named Directional Light.
			if (Sun == Vector3.zero)
			{
				Sun = GameObjectExtension.Find("Directional Light").transform.forward;
			}
			m_transform = base.transform;
			child = m_transform.GetChild(0);
			childObject = child.gameObject;
			initialized = true;
		}
		lastPosition = new Vector3(1f, 1f, 99999f);
		Shadows.Add(this);
	}

	private void OnDisable()
	{
		Shadows.Remove(this);
	}

	public void SetTarget(Transform target)
	{
		Target = target;
		targetObject = Target.gameObject;
		if (scaleShadow)
		{
			Transform transform = target.GetComponentInParent<CarPhysics>().transform;
			Collider[] componentsInChildren = transform.GetComponentsInChildren<Collider>(false);
			Quaternion rotation = transform.rotation;
			// With the rotation zeroed, the world-space collider boxes line up with the car's own
			// axes, so size.x and size.z are its width and length; the original rotation is put
			// back on both paths.
			transform.rotation = Quaternion.identity;
			if (componentsInChildren.Length == 0)
			{
				transform.rotation = rotation;
				return;
			}
			Bounds bounds = componentsInChildren[0].bounds;
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				bounds.Encapsulate(componentsInChildren[i].bounds);
			}
			transform.rotation = rotation;
			// One unit of margin on each axis.
			maxXSize = bounds.size.x + 1f;
			maxZSize = bounds.size.z + 1f;
			target.rotation = rotation;
		}
	}

	public void ShadowUpdate()
	{
		if (!Enabled)
		{
			childObject.SetActive(false);
			return;
		}
		if (!Target)
		{
			// A destroyed target takes this shadow object with it.
			UnityEngine.Object.Destroy(base.gameObject);
			return;
		}
		if (!targetObject.activeInHierarchy)
		{
			childObject.SetActive(false);
			return;
		}
		if (distanceHide && (Target.position - CameraManager.TransformCurrent.position).sqrMagnitude > hideDistance * QualitySettings.lodBias * QualitySettings.lodBias)
		{
			childObject.SetActive(false);
			return;
		}
		RaycastHit hitInfo = default(RaycastHit);
		if (Physics.Raycast(Target.position, Sun, out hitInfo, 20f, layerMask))
		{
			hitLastFrame = true;
			childObject.SetActive(true);
			// Align with the surface, then drop the yaw so only the child carries the target's
			// heading.
			m_transform.up = hitInfo.normal;
			m_transform.position = hitInfo.point + Vector3.up * 0.01f;
			Vector3 eulerAngles = m_transform.eulerAngles;
			eulerAngles.y = 0f;
			m_transform.eulerAngles = eulerAngles;
			float pitchDiff = m_transform.eulerAngles.x;
			float rollDiff = m_transform.eulerAngles.z;
			child.localEulerAngles = new Vector3(0f, Target.eulerAngles.y, 0f);
			if (scaleShadow)
			{
				// The angle gap is folded into 0..90 degrees and normalised: ground pitch 350 and
				// target pitch 10 give 340, folded to 20, so the length sits 0.22 of the way from
				// maximum to minimum.
				pitchDiff = Mathf.Abs(pitchDiff - Target.eulerAngles.x);
				if (pitchDiff > 180f)
				{
					pitchDiff = 0f - pitchDiff + 360f;
				}
				if (pitchDiff > 90f)
				{
					pitchDiff = 0f - pitchDiff + 180f;
				}
				pitchDiff /= 90f;
				float zSize = Mathf.Lerp(m_maxZSize, m_minZSize, pitchDiff);
				rollDiff = Mathf.Abs(rollDiff - Target.eulerAngles.z);
				if (rollDiff > 180f)
				{
					rollDiff = 0f - rollDiff + 360f;
				}
				if (rollDiff > 90f)
				{
					rollDiff = 0f - rollDiff + 180f;
				}
				rollDiff /= 90f;
				float xSize = Mathf.Lerp(m_maxXSize, m_minXSize, rollDiff);
				child.localScale = new Vector3(xSize, 1f, zSize);
			}
		}
		else
		{
			hitLastFrame = false;
			childObject.SetActive(false);
		}
	}
}
