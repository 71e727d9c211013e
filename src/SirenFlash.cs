/*
 * Flashes a police siren's red and blue lights and renderers in a 12-step pattern and plays its
 * looping siren sound. Enabling adds the transform to AllSirens and the lights to
 * UILighting.Lights. It randomises the starting step, delay and sound so sirens fall out of sync,
 * then runs one step at once. Disabling removes those registrations.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SirenFlash : MonoBehaviour
{
	public static List<Transform> AllSirens = new List<Transform>();

	public MeshRenderer[] Red;

	public MeshRenderer[] Blue;

	public Behaviour[] RedLights;

	public Behaviour[] BlueLights;

	private bool RedBool;

	private bool BlueBool;

	public AudioSource Sound;

	private int sirenset;

	private float waitfactor;

	public float flashDelay = 0.1f;

	private void OnDisable()
	{
		AllSirens.Remove(base.transform);
		for (int i = 0; i < RedLights.Length; i++)
		{
			Light light = RedLights[i] as Light;
			UILighting.Lights.Remove(light);
		}
		for (int j = 0; j < BlueLights.Length; j++)
		{
			Light light2 = BlueLights[j] as Light;
			UILighting.Lights.Remove(light2);
		}
	}

	private void OnEnable()
	{
		AllSirens.Add(base.transform);
		// Initial wait of 0 to 0.15 seconds of fixed time before the first step advances.
		waitfactor = UnityEngine.Random.Range(0f, 15f) / 100f;
		// Starting step from 0 to 10, since Random.Range with ints excludes the upper bound.
		sirenset = UnityEngine.Random.Range(0, 11);
		if (Sound.enabled)
		{
			Sound.Play();
		}
		Sound.loop = true;
		Sound.time = UnityEngine.Random.Range(0, Mathf.RoundToInt(Sound.clip.length));
		// Pitch between 0.95 and 1.04.
		Sound.pitch = (float)UnityEngine.Random.Range(0, 10) / 100f + 0.95f;
		Sound.spatialBlend = 1f;
		Sound.maxDistance = 500f;
		Sound.minDistance = 20f;
		Sound.rolloffMode = AudioRolloffMode.Logarithmic;
		for (int i = 0; i < RedLights.Length; i++)
		{
			Light light = RedLights[i] as Light;
			UILighting.Lights.Add(light);
		}
		for (int j = 0; j < BlueLights.Length; j++)
		{
			Light light2 = BlueLights[j] as Light;
			UILighting.Lights.Add(light2);
		}
		FixedUpdate();
	}

	private void FixedUpdate()
	{
		// Steps advance every flashDelay seconds: 0, 2 and 4 light red, 6, 8 and 10 light blue,
		// odd steps are dark, and after 11 the cycle wraps to 0.
		if (Time.fixedTime >= waitfactor)
		{
			if (sirenset < 6)
			{
				if (sirenset % 2 == 0)
				{
					RedBool = true;
				}
				else
				{
					RedBool = false;
				}
				BlueBool = false;
			}
			else
			{
				RedBool = false;
				if (sirenset % 2 == 0)
				{
					BlueBool = true;
				}
				else
				{
					BlueBool = false;
				}
			}
			waitfactor = Time.fixedTime + flashDelay;
			sirenset++;
			if (sirenset > 11)
			{
				sirenset = 0;
			}
		}
		if (RedBool)
		{
			for (int i = 0; i < RedLights.Length; i++)
			{
				RedLights[i].enabled = true;
			}
			for (int j = 0; j < Red.Length; j++)
			{
				Red[j].enabled = true;
			}
		}
		else
		{
			for (int k = 0; k < RedLights.Length; k++)
			{
				RedLights[k].enabled = false;
			}
			for (int l = 0; l < Red.Length; l++)
			{
				Red[l].enabled = false;
			}
		}
		if (BlueBool)
		{
			for (int m = 0; m < BlueLights.Length; m++)
			{
				BlueLights[m].enabled = true;
			}
			for (int n = 0; n < Blue.Length; n++)
			{
				Blue[n].enabled = true;
			}
		}
		else
		{
			for (int num = 0; num < BlueLights.Length; num++)
			{
				BlueLights[num].enabled = false;
			}
			for (int num2 = 0; num2 < Blue.Length; num2++)
			{
				Blue[num2].enabled = false;
			}
		}
	}
}
