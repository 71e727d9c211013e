using UnityEngine;

/// <summary>
/// The spark burst a car throws on a hard hit; one instance per car, moved to each contact point.
/// </summary>
public class Sparks : MonoBehaviour {
    ParticleSystem particleSystem;

    Transform m_transform;

    void Start()
    {
        particleSystem = GetComponent<ParticleSystem>();

        m_transform = transform;
    }

    /// <summary>
    /// The system is moved to the point and parented to the car, so the sparks travel with it, then
    /// 30 particles are emitted.
    /// </summary>
    public void emit(Vector3 point, Transform parent) {
        m_transform.position = point;
        m_transform.parent = parent;
        particleSystem.Emit(30);
    }

}
