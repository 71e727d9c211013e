/*
 * Holds only a private array of particle system renderers and a private bool array.
 */
using UnityEngine;

public class StopParticles : MonoBehaviour {
	private ParticleSystemRenderer[] particles;
	private bool[] bloos;
}
