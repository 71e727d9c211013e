/*
 * On first enable, records each direct child's local pose, finds the lights and adds a Sleep with
 * ModifyGravity to each rigidbody. Every enable restores those poses, registers the lights with
 * UILighting and flashes them one at a time every 0.2 s, from a random start offset. OnDisable
 * unregisters the lights and stops the flashing.
 */
using UnityEngine;

public class HeavyBarrier : MonoBehaviour {
	Transform[] children;
	Vector3[] startPosition;
	Vector3[] startRotation;
	Light[] lights;
	GameObject[] LightObjects;
	int counter;
	bool needInitialization=true;

	void OnEnable() {
		if (needInitialization) {
			children = new Transform[transform.childCount];
			startPosition = new Vector3[transform.childCount];
			startRotation = new Vector3[transform.childCount];

			for (int i = 0 ; i < children.Length ; i++) {
				children[i] = transform.GetChild(i);
				startPosition[i] = children[i].localPosition;
				startRotation[i] = children[i].localEulerAngles;
			}
			lights = GetComponentsInChildren<Light>();
			LightObjects = new GameObject[lights.Length];
			for (int i = 0 ; i < lights.Length ; i++) {
				LightObjects[i] = lights[i].gameObject;
			}
			Rigidbody[] bodies = GetComponentsInChildren<Rigidbody>();

			for (int i = 0 ; i < bodies.Length ; i++ ) {
				bodies[i].gameObject.AddComponent<Sleep>().ModifyGravity=true;
			}
			needInitialization=false;
		}
		for (int i = 0 ; i < children.Length ; i++) {
			children[i].localPosition = startPosition[i];
			children[i].localEulerAngles = startRotation[i];
		}
		for (int i = 0 ; i < lights.Length ; i++) {
			UILighting.Lights.Add(lights[i]);
		}

		InvokeRepeating("Lights",Random.Range(0,0.2f),0.2f);
	}

	private void Lights() {
		// The counter wraps, so three lights light in order 0, 1, 2, 0.
		if (counter>=lights.Length) {
			counter=0;
		} 
		for (int i = 0; i < lights.Length ; i++) {
			LightObjects[i].SetActive ( counter == i);
		}
		counter++;
	}

	void OnDisable() {
		for (int i = 0 ; i < lights.Length ; i++) {
			UILighting.Lights.Remove(lights[i]);
		}
		CancelInvoke();
	}
}
