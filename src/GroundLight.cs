/*
 * Projects a child light onto the Ground layer by raycasting 20 units down from this object each
 * late frame. It aligns the child to the hit normal and the object's heading, and hides it when
 * nothing is hit or the camera is beyond 80 units scaled by LOD bias.
 */
using UnityEngine;

public class GroundLight : MonoBehaviour
{
	int layerMask;

	Transform child;
	Transform child2;
	Transform m_transform;
	void Start()
	{
		layerMask |= 1 << LayerMask.NameToLayer("Ground");
		child = transform.GetChild(0);
		child2 = child.GetChild(0);
		childObject = child.gameObject;

		m_transform = transform;
	}

	public const float hideDistance = 6400;

	GameObject childObject;
	void LateUpdate()
	{
		if ((m_transform.position - CameraManager.TransformCurrent.position).sqrMagnitude > hideDistance * QualitySettings.lodBias * QualitySettings.lodBias)
		{
			childObject.SetActive(false);
			return;
		}
		RaycastHit hit;
		if (Physics.Raycast(m_transform.position, -m_transform.up, out hit, 20, layerMask))
		{
			child.position = hit.point;
			child.up = hit.normal;

			var forward = child2.localEulerAngles;
			forward.y = m_transform.eulerAngles.y;
			child2.localEulerAngles = forward;

			childObject.SetActive(true);
		}
		else
		{
			childObject.SetActive(false);
		}
	}

	void OnDisable()
	{
		if (!childObject)
		{
			// OnDisable can run before Start, so the cached references are filled first.
			Start();
		}
		childObject.SetActive(false);
	}
}
