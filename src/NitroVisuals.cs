/*
 * Shows a nitro effect under a car. While Enabled, each frame turns on the light and the particle
 * emission, and if ground lies within 10 units below, it places a flash effect on that ground,
 * aligned to the surface. SpawnNitro creates the shared prefab under a parent. Player instances
 * register with PlayerController, and the light is listed in UILighting while this component is
 * enabled.
 */
using UnityEngine;

public class NitroVisuals : MonoBehaviour 
{
	/// <summary>
	/// An int assigned to a LayerMask is the mask itself, so 9 selects layers 0 and 3; a value set
	/// in the Inspector replaces it.
	/// </summary>
	public LayerMask ground = 9;
	public bool Enabled;
	public ParticleSystem particles;
	public GameObject flashEffect;
	public Transform pivot;
	public Light light;

	public bool isPlayer;

	Transform flashTransform;

	Transform m_transform;
	ParticleSystem.EmissionModule module;

	void Start () 
	{
		flashTransform = flashEffect.transform;
		m_transform = transform;
		module = particles.emission;
		module.enabled = false;
		light.enabled = false;
		flashEffect.SetActive(false);

		if (!isPlayer)
		{
			return;
		}
		PlayerController.nitroVisuals.Add(this);
	}

	void OnEnable()
	{
		UILighting.Lights.Add(light);
	}

	void OnDisable()
	{
		UILighting.Lights.Remove(light);
	}

	public static NitroVisuals SpawnNitro(Transform parent)
	{
		Transform t = Instantiate(GraphicsManager.instance.Nitro, parent.position, parent.rotation).transform;
		t.parent = parent;
		return t.GetComponent<NitroVisuals>();
	}

	void Update () 
	{
		if (!Enabled)
		{
			light.enabled = false;
			module.enabled = false;
			flashEffect.SetActive(false);
		}
		else
		{
			light.enabled = true;
			RaycastHit hit;
			if (Physics.Raycast(m_transform.position, Vector3.down, out hit, 10f, ground.value))
			{
				flashEffect.SetActive(true);
				flashTransform.position = hit.point;
				flashTransform.up = hit.normal;
				pivot.eulerAngles = new Vector3(0f, m_transform.eulerAngles.y, 0f);

				// Zeroing local pitch and roll after setting the world yaw leaves the pivot turned
				// only about its parent's up axis.
				Vector3 e = pivot.localEulerAngles;
				e.x = 0f;
				e.z = 0f;
				pivot.localEulerAngles = e;
			}
			else
			{
				flashEffect.SetActive(false);
			}
			module.enabled = true;
		}
	}
}
