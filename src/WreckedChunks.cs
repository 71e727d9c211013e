/*
 * Moves and reparents the particle system to a wreck, gives it the wreck's material and bursts 50
 * chunks; Start must run before emit.
 */
using UnityEngine;

public class WreckedChunks : MonoBehaviour {
    ParticleSystem particleSystem;
    ParticleSystemRenderer m;

    Transform m_transform;

    void Start()
    {
        particleSystem = GetComponent<ParticleSystem>();
        m = GetComponent<ParticleSystemRenderer>();

        m_transform = transform;
    }

    public void emit(Vector3 position, Transform Parent,Material material) {
		m_transform.position = position;
		m_transform.parent = Parent;
		m.sharedMaterial = material;
        particleSystem.Emit(50);
    }

}
