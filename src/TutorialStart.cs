/*
 * Plays a music-synced intro: after a half-second black hold it sets global cubemaps for the car
 * shaders and starts the song. Every late frame, the audio playback time then picks which graphic
 * shows, fades it and a black overlay near the end of each slot, and moves the camera between
 * pairs of positions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TutorialStart : MonoBehaviour
{
	private AudioSource audioSource;

	public Graphic[] Graphics;
	public Graphic black;

	[Header("Visuals")]
	public Cubemap CarCube;
	public Cubemap SpecCube;
	public Cubemap MatteCube;

	[Header("Camera")]
	public Camera camera;
	private Transform cam;
	public Transform[] CameraPositions;

	private bool initialized;

	private float samplingRate;
	[Header("Music")]
	public string song = "The Awakening";
	[Header("UI Visuals")]
	public float GraphicFadeTime = 2;
	public float blackFadeTime = 1;
	public float DisplayTime = 16;
	public float positionDuration = 8;


	IEnumerator Start()
	{
		Time.timeScale = 1;
		black.enabled = true;


		audioSource = GetComponent<AudioSource>();
		foreach (var graph in Graphics)
		{
			graph.enabled = false;
		}

		var songClip = Resources.Load<AudioClip>(song);
		samplingRate = songClip.frequency;

		audioSource.clip = songClip;

		Matrix4x4 matrix = new Matrix4x4();
		matrix.SetTRS(Vector3.zero, Quaternion.identity, Vector3.one);
		Shader.SetGlobalMatrix("_SpecRot", matrix);
		Shader.SetGlobalTexture("_CarCube", CarCube);
		Shader.SetGlobalTexture("_MatteCube", MatteCube);
		Shader.SetGlobalTexture("_SpecCube", SpecCube);

		// LateUpdate does nothing until initialized is set after this wait.
		yield return new WaitForSeconds(0.5f);

		initialized = true;
		black.enabled = false;
		for (int i = 0; i < Graphics.Length; i++ )
		{
			Graphics[i].enabled = (i == 0);
		}

		audioSource.Play();
		cam = camera.transform;
		cam.position = CameraPositions[0].position;
		cam.rotation = CameraPositions[0].rotation;
	}
	void LateUpdate()
	{
		if (!initialized)
			return;

		float audioLocation = audioSource.time;

		// Each graphic is shown for DisplayTime seconds; with 16 s, the graphic at index 1 covers
		// 16 to 32 s. Past the last graphic none is shown.
		int index = Mathf.FloorToInt(audioLocation / DisplayTime);
		for (int i = 0; i < Graphics.Length; i++)
		{
			Graphics[i].enabled = (i == index);
		}
		float graphLocation = audioLocation - index * DisplayTime;

		// In the last GraphicFadeTime seconds of a slot the graphic fades out; with the defaults,
		// 14 to 16 s of a slot takes alpha from 1 to 0, so 15 s gives 0.5.
		if (index < Graphics.Length && graphLocation > DisplayTime - GraphicFadeTime)
		{
			float graphFade = graphLocation - (DisplayTime - GraphicFadeTime);
			graphFade /= GraphicFadeTime;

			Graphics[index].color = new Color(1, 1, 1, Mathf.Lerp(1, 0, graphFade));
		}
		// The black overlay fades in over the last blackFadeTime seconds of each slot; at 15.5 s
		// of a slot with the defaults it is half opaque.
		if (graphLocation > DisplayTime - blackFadeTime)
		{
			black.enabled = true;

			float blackFade = graphLocation - (DisplayTime - blackFadeTime);
			blackFade /= blackFadeTime;
			black.color = new Color(0, 0, 0, Mathf.Lerp(0, 1, blackFade));
		}
		else
		{
			black.enabled = false;
		}

		index = Mathf.FloorToInt(audioLocation / positionDuration);
		graphLocation = audioLocation - index * positionDuration;
		graphLocation /= positionDuration;

		// Camera segments use consecutive pairs of positions; with the defaults, 8 to 16 s moves
		// from position 2 to position 3.
		index *= 2;

		cam.position = Vector3.Lerp(CameraPositions[index].position, CameraPositions[index + 1].position, graphLocation);
		cam.rotation = Quaternion.Lerp(CameraPositions[index].rotation, CameraPositions[index + 1].rotation, graphLocation);
	}

	public void Resume()
	{
		Time.timeScale = 1;
	}
}
