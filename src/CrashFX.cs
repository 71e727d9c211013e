/*
 * Emits 30 sparks at the first contact point when the impact speed exceeds sparkThreshold,
 * comparing squared values to skip a square root.
 */
using UnityEngine;

public class CrashFX : MonoBehaviour {

	public ParticleSystem Sparks;
	public float sparkThreshold=7;

	private Transform sparkTransform;

	void Start () {
		sparkTransform = Sparks.transform;
	}

	void OnCollisionEnter(Collision collision) {
		if (collision.relativeVelocity.sqrMagnitude>sparkThreshold*sparkThreshold) {
			sparkTransform.position = collision.contacts[0].point;
			this.Sparks.Emit(30);
		}
	}
}
