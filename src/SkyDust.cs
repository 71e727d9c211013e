/*
 * Start waits until the static CanStart is true, runs Test once, prewarms if emission came on,
 * plays, and then repeats Test every 2 s. Test enables emission only when the camera is inside a
 * DustZone and within one of the listed zones. LateUpdate starts or stops the system to follow
 * CarPhysics.SmokeEnabled and keeps the emitter on the camera every frame.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(ParticleSystem))]
public class SkyDust : MonoBehaviour
{
	
	public static bool CanStart = true;
	ParticleSystem p;
	ParticleSystem.EmissionModule em;
	Transform m_transform;
	public Chunk.zoneID[] Zones;
	IEnumerator Start()
	{
		p = GetComponent<ParticleSystem>();
		m_transform = transform;
		// The emission module is a handle, so setting em.enabled later changes this particle
		// system directly.
		em = p.emission;
		while(!CanStart)
		{
			yield return null;
		}
		Test ();
		if(em.enabled)
		{
			ParticleSystem.MainModule main = p.main;
			main.prewarm = true;
		}
		p.Play();
		InvokeRepeating("Test",2f,2f);
	}
	void Test()
	{
		if(!CameraManager.TransformCurrent)
		{
			return;
		}
		// Zone indices are camera x and z divided by 1000 and rounded; for example, x = 1499 gives
		// 1 and x = 2600 gives 3.
		Chunk.zoneID playerZone = new Chunk.zoneID(Mathf.RoundToInt(CameraManager.TransformCurrent.position.x / 1000), Mathf.RoundToInt(CameraManager.TransformCurrent.position.z / 1000));
		bool zoneAllow = false;
		for(int i = 0; i < Zones.Length; i++)
		{
			if(playerZone.x == Zones[i].x && playerZone.y == Zones[i].y)
			{
				zoneAllow = true;
			}
		}
		em.enabled = DustZone.InDustBounds(CameraManager.TransformCurrent.position) && zoneAllow;
		m_transform.position = CameraManager.TransformCurrent.position;
	}
	void LateUpdate()
	{
		if(CarPhysics.SmokeEnabled)
		{
			if(!p.isPlaying)
			{
				p.Play();
			}
		}
		else
		{
			if(p.isPlaying)
			{
				p.Stop();
			}
		}
		// Like Test, this skips the move when there is no camera transform.
		if(CameraManager.TransformCurrent)
		{
			m_transform.position = CameraManager.TransformCurrent.position;
		}
	}

}
